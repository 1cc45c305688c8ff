// Stand-in for the Unity engine: Resources (views, text, audio, images from files), assets, WWW, AssetBundle, Caching.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		/// Reads Root/path.* (the first file whose asset is of the asked type); null when there is none.
		public static Object Load(string path, Type type)
		{
			string full = Path.Combine(Root, path);
			string dir = Path.GetDirectoryName(full);
			string stem = Path.GetFileName(full);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			foreach (string file in Directory.GetFiles(dir, stem + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == stem).OrderBy(f => f))
			{
				// Each call reads the file again and builds a new object. Unity's Resources.Load
				// returns the same loaded asset on repeated calls.
				Object asset = FromFile(file, stem);
				if (type.IsInstanceOfType(asset))
				{
					return asset;
				}
			}
			return null;
		}

		static Object FromFile(string file, string name)
		{
			byte[] bytes = File.ReadAllBytes(file);
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".wav":
					return AudioClip.FromWav(name, bytes);
				case ".png":
				case ".jpg":
					Texture2D texture = new Texture2D(2, 2);
					texture.name = name;
					texture.LoadImage(bytes);
					return texture;
				case ".json":
					using (JsonDocument doc = JsonDocument.Parse(bytes, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
					{
						if (IsView(doc.RootElement))
						{
							return BuildView(name, doc.RootElement);
						}
					}
					break;
			}
			return new TextAsset(name, bytes);
		}

		static bool IsView(JsonElement value)
		{
			return value.ValueKind == JsonValueKind.Object && value.TryGetProperty("components", out _);
		}

		/// A JSON asset of a bundle: a view becomes a template GameObject, anything else a TextAsset.
		internal static Object FromJson(string name, JsonElement value)
		{
			if (IsView(value))
			{
				return BuildView(name, value);
			}
			string text = value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
			return new TextAsset(name, Encoding.UTF8.GetBytes(text));
		}

		/// Builds an inactive template (kept out of the scene) from a view: components, list lengths (a count, or
		/// { "count", "view" } for elements built from another view), values (an asset by its Resources path), parts, messages.
		internal static GameObject BuildView(string name, JsonElement view)
		{
			GameObject root = new GameObject(name, true);
			List<Component> components = new List<Component>();
			foreach (JsonElement c in view.GetProperty("components").EnumerateArray())
			{
				components.Add(root.AddComponent(FindType(c.GetString())));
			}
			JsonElement part;
			if (view.TryGetProperty("lists", out part))
			{
				foreach (JsonProperty list in part.EnumerateObject())
				{
					Component owner;
					FieldInfo f = FindField(components, list.Name, out owner);
					Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
					bool fromView = list.Value.ValueKind == JsonValueKind.Object;
					int n = fromView ? list.Value.GetProperty("count").GetInt32() : list.Value.GetInt32();
					Array items = Array.CreateInstance(element, n);
					for (int i = 0; i < n; i++)
					{
						items.SetValue(fromView ? ElementFromView(element, list.Name + i, root, list.Value.GetProperty("view").GetString()) : Element(element, list.Name + i, root), i);
					}
					f.SetValue(owner, f.FieldType.IsArray ? items : Activator.CreateInstance(f.FieldType, items));
				}
			}
			if (view.TryGetProperty("values", out part))
			{
				SetValues(components, part);
			}
			if (view.TryGetProperty("parts", out part))
			{
				foreach (JsonProperty p in part.EnumerateObject())
				{
					Place(root, p.Name, p.Value);
				}
			}
			if (view.TryGetProperty("messages", out part))
			{
				foreach (JsonElement m in part.EnumerateArray())
				{
					JsonElement to;
					GameObject target = m.TryGetProperty("to", out to) ? root.transform.Find(to.GetString()).gameObject : root;
					Wire(root, m.GetProperty("from").GetString(), target, m.GetProperty("method").GetString());
				}
			}
			return root;
		}

		static void SetValues(List<Component> components, JsonElement values)
		{
			foreach (JsonProperty value in values.EnumerateObject())
			{
				Component owner;
				FieldInfo f = FindField(components, value.Name, out owner);
				f.SetValue(owner, Convert(value.Value, f.FieldType));
			}
		}

		static Type FindType(string name)
		{
			Type type;
			if (!Types.TryGetValue(name, out type))
			{
				type = Search(name);
				if (type == null)
				{
					// The game's assembly may not be loaded yet: load what the loaded assemblies reference.
					foreach (AssemblyName reference in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetReferencedAssemblies()).ToArray())
					{
						if (!reference.Name.StartsWith("System") && !reference.Name.StartsWith("Microsoft") && reference.Name != "netstandard" && reference.Name != "mscorlib")
						{
							Assembly.Load(reference);
						}
					}
					type = Search(name);
				}
				Types[name] = type ?? throw new InvalidOperationException("View component type not found: " + name);
			}
			return type;
		}

		static Type Search(string name)
		{
			return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
		}

		static FieldInfo FindField(List<Component> components, string name, out Component owner)
		{
			foreach (Component c in components)
			{
				for (Type t = c.GetType(); t != null; t = t.BaseType)
				{
					FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
					if (f != null)
					{
						owner = c;
						return f;
					}
				}
			}
			throw new InvalidOperationException("View field not found: " + name);
		}

		static object Element(Type type, string name, GameObject root)
		{
			if (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
			{
				return Lifecycle.Child(root, name, type, 0);
			}
			return type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
		}

		static object ElementFromView(Type type, string name, GameObject root, string path)
		{
			GameObject part = Load<GameObject>(path);
			part.name = name;
			part.transform.AttachTo(root.transform);
			return type == typeof(GameObject) ? part : part.GetComponent(type);
		}

		/// The part at path (a blank child when missing): the parts it holds (paths from the root) move into it,
		/// it gets its components and their values, and "active": false makes it start inactive.
		static void Place(GameObject root, string path, JsonElement spec)
		{
			Transform target = Part(root, path, typeof(Transform));
			JsonElement value;
			if (spec.TryGetProperty("holds", out value))
			{
				foreach (JsonElement held in value.EnumerateArray())
				{
					root.transform.Find(held.GetString()).AttachTo(target);
				}
			}
			if (spec.TryGetProperty("components", out value))
			{
				foreach (JsonElement c in value.EnumerateArray())
				{
					target.gameObject.AddComponent(FindType(c.GetString()));
				}
			}
			if (spec.TryGetProperty("values", out value))
			{
				SetValues(target.gameObject.Components, value);
			}
			if (spec.TryGetProperty("active", out value))
			{
				target.gameObject.SetActive(value.GetBoolean());
			}
		}

		/// The child at path, made with a component of type when missing.
		static Transform Part(GameObject root, string path, Type type)
		{
			Transform found = root.transform.Find(path);
			if (found != null)
			{
				return found;
			}
			int cut = path.LastIndexOf('/');
			GameObject parent = cut < 0 ? root : root.transform.Find(path.Substring(0, cut)).gameObject;
			return ((Component)Lifecycle.Child(parent, path.Substring(cut + 1), type, 0)).transform;
		}

		static object Convert(JsonElement value, Type type)
		{
			switch (value.ValueKind)
			{
				case JsonValueKind.String:
					return type.IsEnum ? Enum.Parse(type, value.GetString()) : typeof(Object).IsAssignableFrom(type) ? Load(value.GetString(), type) : value.GetString();
				case JsonValueKind.Number:
					return type.IsEnum ? Enum.ToObject(type, value.GetInt32()) : System.Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
				default:
					return value.GetBoolean();
			}
		}

		/// The child at path from (made with a tk2dUIItem when missing) sends its tk2d message (SendMessageOn...MethodName) to target.
		static void Wire(GameObject root, string from, GameObject target, string method)
		{
			Transform sender = Part(root, from, FindType("tk2dUIItem"));
			foreach (Component c in sender.gameObject.Components)
			{
				FieldInfo targetField = c.GetType().GetField("sendMessageTarget", Any);
				FieldInfo name = c.GetType().GetFields(Any).FirstOrDefault(f => f.Name.StartsWith("SendMessageOn") && f.FieldType == typeof(string));
				if (targetField != null && name != null)
				{
					targetField.SetValue(c, target);
					name.SetValue(c, method);
				}
			}
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			data = bytes;
		}

		public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return data; } }
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		/// Length from the RIFF header: data size / bytes per second.
		internal static AudioClip FromWav(string name, byte[] b)
		{
			int byteRate = 0;
			int dataSize = 0;
			for (int pos = 12; pos + 8 <= b.Length; )
			{
				string id = Encoding.ASCII.GetString(b, pos, 4);
				int size = BitConverter.ToInt32(b, pos + 4);
				if (id == "fmt ")
				{
					byteRate = BitConverter.ToInt32(b, pos + 16);
				}
				else if (id == "data")
				{
					dataSize = size;
				}
				pos += 8 + size + (size & 1);
			}
			return new AudioClip { name = name, length = byteRate > 0 ? dataSize / (float)byteRate : 0 };
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// The mipmap argument is ignored and no pixel storage is made.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public TextureFormat format { get; private set; }

		/// Takes the size from a PNG or JPEG header; false for other data.
		public bool LoadImage(byte[] data)
		{
			// No pixels are decoded or kept here. Unity's LoadImage decodes the image data into
			// the texture.
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P')
			{
				width = BigEndian(data, 16, 4);
				height = BigEndian(data, 20, 4);
				return true;
			}
			for (int i = 2; data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length && data[i] == 0xFF; i += 2 + BigEndian(data, i + 2, 2))
			{
				if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC2)
				{
					height = BigEndian(data, i + 5, 2);
					width = BigEndian(data, i + 7, 2);
					return true;
				}
			}
			return false;
		}

		static int BigEndian(byte[] b, int at, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++)
			{
				v = (v << 8) | b[at + i];
			}
			return v;
		}
	}

	/// file:// URLs are read at once; any other host is unreachable.
	public class WWW : IDisposable
	{
		AssetBundle bundle;

		public WWW(string url)
		{
			this.url = url;
			string path = url.StartsWith("file://") ? new Uri(url).LocalPath : null;
			if (path != null && File.Exists(path))
			{
				bytes = File.ReadAllBytes(path);
			}
			else
			{
				error = path == null ? "Could not resolve host" : "Couldn't open file " + path;
			}
		}

		public string url { get; private set; }
		public byte[] bytes { get; private set; }
		public string error { get; private set; }
		/// <summary>
		/// This is always true because the constructor reads the file at once. In Unity the
		/// download runs over later frames and isDone starts false.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1; } }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				return bytes != null && t.LoadImage(bytes) ? t : null;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && bytes != null)
				{
					bundle = new AssetBundle(new Uri(url).LocalPath, text);
				}
				return bundle;
			}
		}

		public void LoadImageIntoTexture(Texture2D texture)
		{
			texture.LoadImage(bytes);
		}

		public void Dispose()
		{
			bytes = null;
			bundle = null;
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			WWW www = new WWW(url);
			if (www.error == null)
			{
				Caching.Record(url, version);
			}
			return www;
		}
	}

	public static class Caching
	{
		static readonly HashSet<string> Cached = new HashSet<string>();

		public static bool ready { get { return true; } }

		public static bool IsVersionCached(string url, int version)
		{
			return Cached.Contains(url + "#" + version);
		}

		internal static void Record(string url, int version)
		{
			Cached.Add(url + "#" + version);
		}

		internal static void Clear()
		{
			Cached.Clear();
		}
	}

	/// A bundle file: { "assets": { "<name>": <view or any JSON> } }; its audio clips are the files "<bundle>.<name>.wav" beside it.
	public class AssetBundle : Object
	{
		readonly Dictionary<string, JsonElement> assets;
		readonly Dictionary<string, byte[]> clips;

		internal AssetBundle(string path, string json)
		{
			name = Path.GetFileNameWithoutExtension(path);
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				assets = doc.RootElement.GetProperty("assets").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.Clone());
			}
			clips = Directory.GetFiles(Path.GetDirectoryName(path), name + ".*.wav").ToDictionary(f => Path.GetFileNameWithoutExtension(f).Substring(name.Length + 1), File.ReadAllBytes);
		}

		public bool Contains(string name)
		{
			return assets.ContainsKey(name) || clips.ContainsKey(name);
		}

		public Object LoadAsset(string name)
		{
			JsonElement value;
			byte[] clip;
			return clips.TryGetValue(name, out clip) ? AudioClip.FromWav(name, clip) : assets.TryGetValue(name, out value) ? Resources.FromJson(name, value) : null;
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return new AssetBundleRequest(LoadAsset(name));
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			// The argument is ignored, so objects already loaded from the bundle stay alive. In
			// Unity, passing true destroys them.
			assets.Clear();
			clips.Clear();
		}
	}

	public class AssetBundleRequest
	{
		internal AssetBundleRequest(Object asset)
		{
			this.asset = asset;
		}

		public Object asset { get; private set; }
		/// <summary>
		/// This is always true because LoadAssetAsync loads the asset at once. Unity completes such
		/// requests over later frames.
		/// </summary>
		public bool isDone { get { return true; } }
	}
}
