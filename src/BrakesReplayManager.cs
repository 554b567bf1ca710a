/// <summary>
/// Records runs and plays them back as replays or ghosts.
/// </summary>
public static class BrakesReplayManager
{
	static bool playing;

	/// <summary>
	/// True while a replay is being watched.
	/// </summary>
	public static bool PlayingReplay()
	{
		return playing;
	}
}
