// Stand-in for the Unity engine: MonoBehaviour (coroutines, Invoke), Time, Input and the frame loop (EngineLoop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		sealed class Invocation
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Due;
			public float Rate;
		}

		static readonly List<Invocation> Invokes = new List<Invocation>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Start(routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Lifecycle.Find(GetType(), methodName, 0);
			return Start((IEnumerator)m.Invoke(this, null), methodName);
		}

		Coroutine Start(IEnumerator routine, string name)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + gameObject.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, name);
			Coroutine.Running.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(string methodName)
		{
			Stop(c => c.Name == methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Stop(c => c.Routine == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			routine.Done = true;
		}

		public void StopAllCoroutines()
		{
			Stop(c => true);
		}

		void Stop(Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in Coroutine.Running.Where(c => c.Owner == this && which(c)))
			{
				c.Done = true;
			}
		}

		public void Invoke(string methodName, float time)
		{
			InvokeRepeating(methodName, time, 0);
		}

		/// Calls the method after time seconds, then every repeatRate seconds when that is above 0.
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Invokes.Add(new Invocation { Owner = this, Method = methodName, Due = Time.time + time, Rate = repeatRate });
		}

		/// Calls the invokes that are due (repeating ones are rescheduled).
		internal static void RunInvokes()
		{
			foreach (Invocation i in Invokes.ToArray())
			{
				if (i.Owner.Destroyed)
				{
					Invokes.Remove(i);
				}
				else if (Time.time >= i.Due - 1e-4f)
				{
					if (i.Rate > 0)
					{
						i.Due += i.Rate;
					}
					else
					{
						Invokes.Remove(i);
					}
					Lifecycle.Call(i.Owner, i.Method);
				}
			}
		}

		internal static void ClearInvokes()
		{
			Invokes.Clear();
		}
	}

	/// A running coroutine: a stack of nested enumerators and what the top one waits for.
	public sealed class Coroutine
	{
		internal static readonly List<Coroutine> Running = new List<Coroutine>();
		internal readonly MonoBehaviour Owner;
		internal readonly IEnumerator Routine;
		internal readonly string Name;
		internal bool Done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		readonly int startFrame;
		object waitFor;
		float waitUntil;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Owner = owner;
			Routine = routine;
			Name = name;
			startFrame = Time.frameCount;
			stack.Push(routine);
		}

		bool Ready()
		{
			if (waitFor == null)
			{
				return true;
			}
			if (waitFor is WaitForSeconds)
			{
				return Time.time >= waitUntil - 1e-4f;
			}
			if (waitFor is Coroutine)
			{
				return ((Coroutine)waitFor).Done;
			}
			PropertyInfo isDone = waitFor.GetType().GetProperty("isDone");
			return isDone == null || (bool)isDone.GetValue(waitFor);
		}

		/// Runs the coroutine until its next yield, unless it still waits.
		internal void Step()
		{
			if (!Ready())
			{
				return;
			}
			while (!Done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogError(e.ToString());
					Done = true;
					return;
				}
				if (!more)
				{
					stack.Pop();
					Done = Done || stack.Count == 0;
					continue;
				}
				if (top.Current is IEnumerator)
				{
					stack.Push((IEnumerator)top.Current);
					continue;
				}
				waitFor = top.Current;
				if (waitFor is WaitForSeconds)
				{
					waitUntil = Time.time + ((WaitForSeconds)waitFor).Seconds;
				}
				return;
			}
		}

		internal static void StepAll()
		{
			foreach (Coroutine c in Running.ToArray())
			{
				if (c.Owner.Destroyed || !c.Owner.gameObject.activeInHierarchy)
				{
					c.Done = true;
				}
				if (!c.Done && c.startFrame != Time.frameCount)
				{
					c.Step();
				}
			}
			Running.RemoveAll(c => c.Done);
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}

	/// Game time: each frame of EngineLoop is 1/60 s.
	public static class Time
	{
		internal static int Frames;

		/// <summary>
		/// Game time advances by exactly 1/60 s per EngineLoop frame, with no link to the real
		/// clock. In Unity, time follows real elapsed time.
		/// </summary>
		public static float time { get { return (float)(Frames / 60.0); } }
		public static float deltaTime { get { return EngineLoop.FrameTime; } }
		/// <summary>
		/// This is the same 1/60 s frame time, unlike Unity's default fixed step of 0.02 s.
		/// </summary>
		public static float fixedDeltaTime { get { return EngineLoop.FrameTime; } }
		public static int frameCount { get { return Frames; } }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key)
		{
			return Down.Contains(key);
		}

		/// Stand-in call: the key counts as pressed down during the next frame only.
		public static void PressKey(KeyCode key)
		{
			Pressed.Add(key);
		}

		internal static void BeginFrame()
		{
			Down.UnionWith(Pressed);
			Pressed.Clear();
		}

		internal static void EndFrame()
		{
			Down.Clear();
		}

		internal static void Reset()
		{
			Pressed.Clear();
			Down.Clear();
		}
	}

	/// The stand-in's frame loop: run game time in frames of 1/60 s.
	public static class EngineLoop
	{
		public const float FrameTime = 1f / 60f;
		public static event Action OnFrame;
		public static Action<string> SceneLoader;

		public static void Run(float seconds)
		{
			RunFrames((int)Math.Round(seconds * 60));
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
			{
				Frame();
			}
		}

		static void Frame()
		{
			Time.Frames++;
			Input.BeginFrame();
			foreach (Behaviour b in Lifecycle.Live())
			{
				if (b.EnabledNow && !b.Started)
				{
					b.Started = true;
					Lifecycle.Call(b, "Start");
				}
			}
			Each("Update");
			Coroutine.StepAll();
			MonoBehaviour.RunInvokes();
			Each("LateUpdate");
			// FixedUpdate runs exactly once per frame and after LateUpdate. Unity runs it zero or
			// more times per frame, before Update.
			Each("FixedUpdate");
			if (OnFrame != null)
			{
				OnFrame();
			}
			Object.FlushDestroys();
			Input.EndFrame();
		}

		static void Each(string method)
		{
			foreach (Behaviour b in Lifecycle.Live())
			{
				if (b.EnabledNow && b.Started && !b.Destroyed)
				{
					Lifecycle.Call(b, method);
				}
			}
		}

		/// Destroys every object, drops running tweens and clears the stand-in's records; OnFrame subscribers stay.
		public static void Reset()
		{
			Object.DestroyAll();
			Coroutine.Running.Clear();
			Holoville.HOTween.HOTween.Clear();
			MonoBehaviour.ClearInvokes();
			Time.Frames = 0;
			Input.Reset();
			Debug.Messages.Clear();
			Application.Clear();
			Caching.Clear();
		}
	}
}
