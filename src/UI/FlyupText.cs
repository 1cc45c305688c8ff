using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Floating text such as "+1000 Credits": Fire places it, rises it while it fades out, then
/// destroys it. SmallMode shows it at half size.
/// </summary>
public class FlyupText : MonoBehaviour
{
	public tk2dTextMesh Text;
	public float Rise = 60f;
	public float Duration = 1.5f;

	public bool SmallMode { get; set; }

	public void Fire(string text, Vector3 position)
	{
		gameObject.SetActive(true);
		transform.position = position;
		if (SmallMode)
		{
			transform.localScale = transform.localScale * 0.5f;
		}

		Text.text = text;
		Text.Commit();

		Color faded = Text.color;
		faded.a = 0f;
		HOTween.To(Text, Duration, new TweenParms().Prop("color", faded).Ease(EaseType.EaseInCirc));
		HOTween.To(transform, Duration, new TweenParms().Prop("position", new Vector3(0f, Rise, 0f), true)
			.Ease(EaseType.EaseOutQuad).OnComplete(() => Destroy(gameObject)));
	}
}
