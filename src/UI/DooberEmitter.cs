using System.Collections;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Coin burst: Emit spreads count coin sprites over duration seconds; each flies from the emitter
/// to a random point of the area (relative to the emitter) and is removed when it lands.
/// </summary>
public class DooberEmitter : MonoBehaviour
{
	public string SpriteName = "coin";
	public float FlightTime = 0.8f;

	public void Emit(int count, float duration, Rect area)
	{
		StartCoroutine(EmitCoins(count, duration, area));
	}

	private IEnumerator EmitCoins(int count, float duration, Rect area)
	{
		for (int i = 0; i < count; i++)
		{
			GameObject coin = new GameObject("Doober");
			coin.transform.parent = transform;
			coin.transform.localPosition = Vector3.zero;
			coin.AddComponent<tk2dSprite>().SetSprite(SpriteName);

			Vector3 target = new Vector3(UnityEngine.Random.Range(area.xMin, area.xMax), UnityEngine.Random.Range(area.yMin, area.yMax), 0f);
			HOTween.To(coin.transform, FlightTime, new TweenParms().Prop("localPosition", target)
				.Ease(EaseType.EaseOutQuad).OnComplete(() => Destroy(coin)));

			yield return new WaitForSeconds(duration / count);
		}
	}
}
