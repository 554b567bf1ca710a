using UnityEngine;

/// <summary>
/// Plays the game's sound effects, one clip per SoundType, and holds the ambience loop.
/// </summary>
public class AudioManager : MonoBehaviour
{
	public enum SoundType
	{
		UI_Select,
		UI_WooshIn,
		UI_Button_Back,
		PresentAwardMedium
	}

	public static AudioManager instance;

	/// <summary>
	/// Indexed by SoundType.
	/// </summary>
	public AudioClip[] soundEffects;
	public GameObject ambience;

	AudioSource source;

	void Awake()
	{
		instance = this;
		source = GetComponent<AudioSource>();
	}

	/// <summary>
	/// Without retrigger, a sound that is still playing is not started again.
	/// </summary>
	public void PlaySoundEffect(SoundType type, bool retrigger = true)
	{
		AudioClip clip = soundEffects[(int)type];
		if (!retrigger && source.isPlaying && source.clip == clip)
			return;

		source.clip = clip;
		source.Play();
	}
}
