using System;
using System.Collections.Generic;
using System.Text;
using Facebook.MiniJSON;

namespace Engine
{
	/// <summary>
	/// A file fetched from the content server by RemoteAssetManager: its bytes (null when it failed), then OnComplete.
	/// </summary>
	public class RemoteAsset : IDisposable
	{
		public string Url { get; internal set; }
		public int Version { get; internal set; }
		public byte[] Bytes { get; private set; }

		public event Action<RemoteAsset> OnComplete;

		public string Text
		{
			get { return Bytes == null ? null : Encoding.UTF8.GetString(Bytes); }
		}

		internal void Complete(byte[] bytes)
		{
			Bytes = bytes;
			if (Bytes != null)
			{
				OnLoaded();
			}
			if (OnComplete != null)
			{
				OnComplete(this);
			}
		}

		/// <summary>Turns the downloaded bytes into the asset's own form.</summary>
		protected virtual void OnLoaded()
		{
		}

		public virtual void Dispose()
		{
			Bytes = null;
			OnComplete = null;
		}
	}

	/// <summary>A remote JSON object, parsed into Data (null when missing or not an object).</summary>
	public class RemoteJSON : RemoteAsset
	{
		public Dictionary<string, object> Data { get; private set; }

		protected override void OnLoaded()
		{
			Data = Json.Deserialize(Text) as Dictionary<string, object>;
		}

		public override void Dispose()
		{
			Data = null;
			base.Dispose();
		}
	}
}
