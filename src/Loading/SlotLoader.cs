using System.Collections;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// Loads a slot machine's bundle for the slot scene; the latest loaded one is LatestLoader.
	/// </summary>
	public class SlotLoader
	{
		public static SlotLoader LatestLoader { get; private set; }

		public AssetBundle Bundle { get; private set; }

		public IEnumerator Load(BundleDescription bundle)
		{
			AssetBundleLoader loader = new AssetBundleLoader();
			yield return loader.LoadBundle(AssetBundleManager.GetBundleUrl(bundle), bundle.Version, bundle.Name + "Machine");
			if (loader.Bundle != null)
			{
				Bundle = loader.Bundle;
				LatestLoader = this;
			}
		}
	}

	/// <summary>The machine the multi-slot scene loads.</summary>
	public class MultiSlotLoader
	{
		public static string TargetMachine { get; set; }
	}
}
