// Stand-in for the Parse SDK's initializer component: Awake records the application id and .NET key.
using UnityEngine;

namespace Parse
{
	public class ParseInitializeBehaviour : MonoBehaviour
	{
		public string applicationID;
		public string dotnetKey;

		public static string InitializedApplicationID { get; private set; }
		public static string InitializedDotnetKey { get; private set; }

		public virtual void Awake()
		{
			InitializedApplicationID = applicationID;
			InitializedDotnetKey = dotnetKey;
		}
	}
}
