// Stand-in for the Unity engine: built-in components (audio, renderer, mesh, camera, particles, colliders); nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// Keeps clip, time, loop, volume and playing state; time runs with game time.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1;
		public bool playOnAwake = true;
		bool playing;
		float offset;
		float startTime;

		/// Stand-in record of PlayOneShot calls (for tests).
		public readonly List<AudioClip> OneShotClips = new List<AudioClip>();
		public AudioClip LastOneShot { get { return OneShotClips.LastOrDefault(); } }
		public int OneShotCount { get { return OneShotClips.Count; } }

		float Elapsed { get { return offset + (playing ? Time.time - startTime : 0); } }

		public float time
		{
			get
			{
				if (clip == null || clip.length <= 0)
				{
					return Elapsed;
				}
				return loop ? Elapsed % clip.length : Elapsed < clip.length ? Elapsed : 0;
			}
			set
			{
				offset = value;
				startTime = Time.time;
			}
		}

		public bool isPlaying { get { return playing && (loop || clip == null || Elapsed < clip.length); } }

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}

		public void Stop()
		{
			playing = false;
			offset = 0;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1)
		{
			OneShotClips.Add(clip);
		}

		void OnEnable()
		{
			if (playOnAwake && clip != null)
			{
				Play();
			}
		}

		void OnDisable()
		{
			Stop();
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Texture mainTexture { get; set; }

		public void SetFloat(string propertyName, float value)
		{
			floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float value;
			floats.TryGetValue(propertyName, out value);
			return value;
		}
	}

	/// Holds a material and world bounds (set, or supplied by BoundsSource from whoever measures the drawn thing).
	public class Renderer : Behaviour
	{
		Material ownMaterial;
		Bounds ownBounds;
		public Func<Bounds> BoundsSource;

		public Material material
		{
			get { return ownMaterial ?? (ownMaterial = new Material { name = name }); }
			set { ownMaterial = value; }
		}

		public Bounds bounds
		{
			get { return BoundsSource != null ? BoundsSource() : ownBounds; }
			set { ownBounds = value; }
		}
	}

	public class Mesh : Object
	{
		Vector2[] uvs = new Vector2[0];

		public Vector2[] uv
		{
			get { return (Vector2[])uvs.Clone(); }
			set { uvs = (Vector2[])value.Clone(); }
		}
	}

	/// Holds a blank quad mesh (four corners).
	public class MeshFilter : Component
	{
		public Mesh sharedMesh = new Mesh { uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) } };
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5;

		/// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
		}
	}

	/// Alive for duration seconds after it is enabled.
	public class ParticleSystem : Behaviour
	{
		public float duration = 1;
		float startTime;

		public bool IsAlive()
		{
			return Time.time - startTime < duration;
		}

		void OnEnable()
		{
			startTime = Time.time;
		}
	}

	public class Collider : Behaviour
	{
	}

	public class Collider2D : Behaviour
	{
	}

	public class Collision2D
	{
		public Collision2D(GameObject gameObject)
		{
			this.gameObject = gameObject;
		}

		public GameObject gameObject { get; private set; }
	}
}
