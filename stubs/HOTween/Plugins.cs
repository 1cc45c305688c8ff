// Stand-in for HOTween (tweening library): plugin values that carry a tween's end value.
namespace Holoville.HOTween.Plugins.Core
{
	public abstract class ABSTweenPlugin
	{
		internal readonly object EndValue;
		internal readonly bool IsRelative;

		protected ABSTweenPlugin(object endValue, bool isRelative)
		{
			EndValue = endValue;
			IsRelative = isRelative;
		}
	}

	public class PlugDouble : ABSTweenPlugin
	{
		/// <summary>
		/// These take only the end value, while HOTween's plugins also offer relative and ease
		/// overloads.
		/// </summary>
		public PlugDouble(double endValue) : base(endValue, false) { }
	}

	public class PlugFloat : ABSTweenPlugin
	{
		public PlugFloat(float endValue) : base(endValue, false) { }
	}

	public class PlugVector3 : ABSTweenPlugin
	{
		public PlugVector3(UnityEngine.Vector3 endValue) : base(endValue, false) { }
	}
}
