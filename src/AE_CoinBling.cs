/*
 * Spawns a coin reward effect at a world position and plays an award sound.
 */
using UnityEngine;
public class AE_CoinBling : MonoBehaviour
{
	public Transform blingPos;
	public int reward = 20;

	public void BlingCoins()
	{
		// Converts blingPos's world position into canvasRect's local space before spawning the
		// reward.
		CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.InverseTransformPoint(blingPos.position), reward);
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PresentAwardMedium);
	}
}
