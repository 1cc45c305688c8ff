// Stand-in for the Bugsnag crash-reporting SDK: only the severity levels that the configs name.
namespace Bugsnag
{
	public enum LogSeverity
	{
		Error,
		Warning,
		Info
	}
}
