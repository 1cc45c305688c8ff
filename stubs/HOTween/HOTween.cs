// Stand-in for HOTween (tweening library): tweens move named fields/properties (found by reflection) of a target
// with a standard ease; tweens and sequences advance on each frame of the engine stand-in (EngineLoop.OnFrame).
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	/// <summary>
	/// This stub defines only eight ease types, while the EaseType enum in HOTween has many more,
	/// such as EaseInQuad and EaseInOutQuad.
	/// </summary>
	public enum EaseType
	{
		Linear, EaseOutQuad, EaseOutBounce, EaseInBack, EaseInCirc, EaseOutCirc, EaseOutElastic, EaseInOutElastic
	}

	/// <summary>Creates, runs and kills tweens.</summary>
	public static class HOTween
	{
		static readonly List<ABSTweenComponent> Running = new List<ABSTweenComponent>();

		static HOTween()
		{
			EngineLoop.OnFrame += Step;
		}

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			var tweener = new Tweener(target, duration, parms);
			Add(tweener);
			return tweener;
		}

		public static Tweener To(object target, float duration, string propName, object endValue)
		{
			return To(target, duration, new TweenParms().Prop(propName, endValue));
		}

		/// <summary>Kills every tween on the target (also inside running sequences); returns how many.</summary>
		public static int Kill(object target)
		{
			int count = 0;
			foreach (var c in Running.ToArray())
			{
				count += c.KillTarget(target);
			}
			return count;
		}

		internal static void Add(ABSTweenComponent c)
		{
			if (!Running.Contains(c))
			{
				Running.Add(c);
			}
		}

		/// <summary>Drops every tween (EngineLoop.Reset).</summary>
		internal static void Clear()
		{
			Running.Clear();
		}

		internal static void Remove(ABSTweenComponent c)
		{
			Running.Remove(c);
		}

		static void Step()
		{
			foreach (var c in Running.ToArray())
			{
				if (!c.killed)
				{
					c.elapsed += Time.deltaTime;
					c.GoTo(c.elapsed);
				}
				if (c.killed || c.isComplete)
				{
					Running.Remove(c);
				}
			}
		}

		internal static double Ease(EaseType ease, double t)
		{
			switch (ease)
			{
				case EaseType.EaseOutQuad:
					return t * (2 - t);
				case EaseType.EaseOutBounce:
					if (t < 1 / 2.75) return 7.5625 * t * t;
					if (t < 2 / 2.75) { t -= 1.5 / 2.75; return 7.5625 * t * t + 0.75; }
					if (t < 2.5 / 2.75) { t -= 2.25 / 2.75; return 7.5625 * t * t + 0.9375; }
					t -= 2.625 / 2.75;
					return 7.5625 * t * t + 0.984375;
				case EaseType.EaseInBack:
					return t * t * (2.70158 * t - 1.70158);
				case EaseType.EaseInCirc:
					return 1 - Math.Sqrt(1 - t * t);
				case EaseType.EaseOutCirc:
					return Math.Sqrt(1 - (t - 1) * (t - 1));
				case EaseType.EaseOutElastic:
					if (t <= 0 || t >= 1) return t;
					return Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * 2 * Math.PI / 0.3) + 1;
				case EaseType.EaseInOutElastic:
					if (t <= 0 || t >= 1) return t;
					t = t * 2 - 1;
					double s = Math.Sin((t - 0.1125) * 2 * Math.PI / 0.45);
					return t < 0 ? -0.5 * Math.Pow(2, 10 * t) * s : 0.5 * Math.Pow(2, -10 * t) * s + 1;
				default:
					return t;
			}
		}
	}

	/// <summary>Common part of Tweener and Sequence: play time, completion and kill state.</summary>
	public abstract class ABSTweenComponent
	{
		internal bool killed;
		internal float elapsed;

		public bool isComplete { get; protected set; }

		/// <summary>Moves to the given time since the component started.</summary>
		internal abstract void GoTo(float time);

		internal abstract int KillTarget(object target);

		public void Kill()
		{
			killed = true;
			HOTween.Remove(this);
		}
	}

	/// <summary>Passed to TweenCallbackWParms completion callbacks.</summary>
	public class TweenEvent
	{
		public readonly Tweener tween;

		internal TweenEvent(Tweener tween)
		{
			this.tween = tween;
		}
	}

	/// <summary>Fluent settings of one tween.</summary>
	public class TweenParms
	{
		internal readonly List<PropTween> props = new List<PropTween>();
		internal EaseType ease = EaseType.EaseOutQuad;
		internal float delay;
		internal TweenDelegate.TweenCallback onComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;

		public TweenParms Prop(string propName, object endValue)
		{
			return Prop(propName, endValue, false);
		}

		public TweenParms Prop(string propName, object endValue, bool isRelative)
		{
			var plugin = endValue as ABSTweenPlugin;
			props.Add(plugin == null
				? new PropTween(propName, endValue, isRelative)
				: new PropTween(propName, plugin.EndValue, plugin.IsRelative || isRelative));
			return this;
		}

		public TweenParms Ease(EaseType easeType)
		{
			ease = easeType;
			return this;
		}

		public TweenParms Delay(float seconds)
		{
			delay = seconds;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback callback)
		{
			onComplete = callback;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms callback)
		{
			onCompleteWParms = callback;
			return this;
		}
	}

	/// <summary>Settings of a sequence.</summary>
	public class SequenceParms
	{
		internal int loops = 1;

		/// <summary>Times the sequence plays; -1 repeats until killed.</summary>
		public SequenceParms Loops(int count)
		{
			loops = count;
			return this;
		}
	}

	/// <summary>One tween of a target's fields/properties; start values are taken when it starts (after the delay).</summary>
	public class Tweener : ABSTweenComponent
	{
		readonly object target;
		readonly float duration;
		readonly TweenParms parms;
		bool started;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target;
			this.duration = duration;
			this.parms = parms;
			foreach (var p in parms.props)
			{
				p.Bind(target);
			}
		}

		internal float FullDuration
		{
			get { return parms.delay + duration; }
		}

		/// <summary>Lets a looping sequence play the tween again from its first start values.</summary>
		internal void Rewind()
		{
			isComplete = false;
		}

		internal override void GoTo(float time)
		{
			if (target is UnityEngine.Object unityObject && unityObject == null)
			{
				killed = true;
				return;
			}
			if (time < parms.delay || isComplete)
			{
				return;
			}
			if (!started)
			{
				started = true;
				parms.props.ForEach(p => p.Start());
			}
			float t = duration > 0 ? Math.Min(1f, (time - parms.delay) / duration) : 1f;
			double eased = t >= 1f ? 1 : HOTween.Ease(parms.ease, t);
			parms.props.ForEach(p => p.Apply(eased));
			if (t >= 1f)
			{
				isComplete = true;
				parms.onComplete?.Invoke();
				parms.onCompleteWParms?.Invoke(new TweenEvent(this));
			}
		}

		internal override int KillTarget(object other)
		{
			if (killed || !ReferenceEquals(target, other))
			{
				return 0;
			}
			Kill();
			return 1;
		}
	}

	/// <summary>A timeline of tweens and callbacks; nothing in it runs until Play.</summary>
	public class Sequence : ABSTweenComponent
	{
		class Item
		{
			public float Time;
			public Tweener Tween;
			public TweenDelegate.TweenCallback Callback;
			public bool Fired;
		}

		readonly List<Item> items = new List<Item>();
		readonly int loops;
		int loopsDone;
		float duration;

		public Sequence() : this(new SequenceParms())
		{
		}

		public Sequence(SequenceParms parms)
		{
			loops = parms.loops;
		}

		/// <summary>
		/// Here Insert accepts only a Tweener and returns nothing, while in HOTween it takes any
		/// tween component, including a nested sequence, and returns the new sequence duration.
		/// </summary>
		public void Insert(float time, Tweener tween)
		{
			HOTween.Remove(tween);
			items.Add(new Item { Time = time, Tween = tween });
			duration = Math.Max(duration, time + tween.FullDuration);
		}

		public void Append(Tweener tween)
		{
			Insert(duration, tween);
		}

		public void AppendInterval(float seconds)
		{
			duration += seconds;
		}

		public void AppendCallback(TweenDelegate.TweenCallback callback)
		{
			InsertCallback(duration, callback);
		}

		public void InsertCallback(float time, TweenDelegate.TweenCallback callback)
		{
			items.Add(new Item { Time = time, Callback = callback });
			duration = Math.Max(duration, time);
		}

		public void Play()
		{
			HOTween.Add(this);
		}

		internal override void GoTo(float time)
		{
			while (!killed)
			{
				float local = time - loopsDone * duration;
				foreach (var item in items.ToArray())
				{
					if (killed || local < item.Time)
					{
						continue;
					}
					if (item.Tween != null)
					{
						if (!item.Tween.killed)
						{
							item.Tween.GoTo(Math.Min(local, duration) - item.Time);
						}
					}
					else if (!item.Fired)
					{
						item.Fired = true;
						item.Callback();
					}
				}
				if (local < duration)
				{
					return;
				}
				loopsDone++;
				if ((loops >= 0 && loopsDone >= loops) || duration <= 0)
				{
					isComplete = true;
					return;
				}
				foreach (var item in items)
				{
					item.Fired = false;
					item.Tween?.Rewind();
				}
			}
		}

		internal override int KillTarget(object target)
		{
			int count = 0;
			foreach (var item in items)
			{
				if (item.Tween != null)
				{
					count += item.Tween.KillTarget(target);
				}
			}
			return count;
		}
	}
}
