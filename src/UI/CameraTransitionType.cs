using UnityEngine;

/// <summary>
/// Names the kind of a screen transition prefab (e.g. "FlyUp"), read by the code that plays it.
/// </summary>
public class CameraTransitionType : MonoBehaviour
{
	public string TransitionType;
}
