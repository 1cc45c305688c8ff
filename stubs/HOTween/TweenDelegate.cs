// Stand-in for HOTween (tweening library): callback delegate types.
namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent data);
	}
}
