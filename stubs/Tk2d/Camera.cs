// Stand-in for 2D Toolkit (tk2d) camera: native resolution and orthographic size (1024x768, size 64, so one
// lobby page is 1024 / 64 = 16 world units). There is no screen, so the target resolution is the native one.
using UnityEngine;

public class tk2dCameraSettings
{
	public float orthographicSize = 64f;
}

public class tk2dCamera : MonoBehaviour
{
	public int nativeResolutionWidth = 1024;
	public int nativeResolutionHeight = 768;
	public tk2dCameraSettings CameraSettings = new tk2dCameraSettings();

	public Vector2 TargetResolution
	{
		get { return new Vector2(nativeResolutionWidth, nativeResolutionHeight); }
	}
}
