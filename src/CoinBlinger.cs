using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Coins flying up from where they were earned to the coin counter, which then shows the new total.
/// </summary>
public class CoinBlinger : MonoBehaviour
{
	public static CoinBlinger instance;

	public RectTransform canvasRect;
	public float flightTime = 0.5f;

	Transform blingTemplate;

	void Awake()
	{
		instance = this;
		blingTemplate = transform.GetChild(0);
		blingTemplate.gameObject.SetActive(false);
	}

	/// <summary>
	/// position is in the canvas's local space.
	/// </summary>
	public void SpawnBling(Vector3 position, int amount)
	{
		Transform bling = Instantiate(blingTemplate, transform);
		bling.gameObject.SetActive(true);
		bling.position = canvasRect.TransformPoint(position);
		bling.GetComponentInChildren<Text>().text = "+" + amount;
		StartCoroutine(Fly(bling));
	}

	IEnumerator Fly(Transform bling)
	{
		Vector3 start = bling.position;
		Vector3 end = transform.position;
		for (float t = 0f; t < 1f; t += Time.unscaledDeltaTime / flightTime)
		{
			bling.position = Vector3.Lerp(start, end, t);
			yield return null;
		}
		Destroy(bling.gameObject);
		CommonScreen.instance.UpdateCoinDisplay();
	}
}
