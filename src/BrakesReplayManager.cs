using System.IO;

/// <summary>
/// Records each run as a replay, and queues the next run to watch a replay or to race it as a
/// ghost.
/// </summary>
public class BrakesReplayManager
{
	/// <summary>
	/// A recorded run.
	/// </summary>
	public class Replay
	{
		public float distance;
		public int theme;
		public int vehicle;
		public int driver;
		public int costume;

		/// <summary>
		/// True for a replay from a friend's link rather than one recorded here.
		/// </summary>
		public bool WasDownloaded;

		public byte[] SaveDataToMemory()
		{
			using (MemoryStream data = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(data))
			{
				writer.Write("FBREPLAY");
				writer.Write(1);
				writer.Write(theme);
				writer.Write(vehicle);
				writer.Write(driver);
				writer.Write(costume);
				writer.Write(distance);
				writer.Flush();
				return data.ToArray();
			}
		}
	}

	enum Mode
	{
		None,
		Recording,
		Playing,
		Challenging
	}

	public static BrakesReplayManager instance = new BrakesReplayManager();

	public static Replay currentReplay;
	public static Replay ghostReplay;
	public static bool bReplayNext;
	public static bool bChallengeNext;

	static Mode mode;
	static bool recording;
	static bool runEnded;
	static bool recordingDisabledNextRun;
	static Replay queued;

	/// <summary>
	/// The run just revived: it is not shared as a replay.
	/// </summary>
	public bool revived;

	public static bool RecordingReplay()
	{
		return recording;
	}

	public static bool PlayingReplay()
	{
		return mode == Mode.Playing;
	}

	public static bool ChallengingReplay()
	{
		return mode == Mode.Challenging;
	}

	/// <summary>
	/// A run starts: it watches or races the queued replay, or is recorded.
	/// </summary>
	public static void StartRun()
	{
		instance.revived = false;
		if (bReplayNext)
		{
			mode = Mode.Playing;
			currentReplay = queued;
		}
		else
		{
			mode = bChallengeNext ? Mode.Challenging : Mode.Recording;
			if (bChallengeNext)
				ghostReplay = queued;
			currentReplay = new Replay { theme = ThemeInfo.currentIndex, vehicle = GameData.GetVehicle(), driver = GameData.GetDriver(), costume = GameData.GetCostume(GameData.GetDriver()) };
		}
		recording = mode == Mode.Recording && !recordingDisabledNextRun;
		runEnded = false;
		bReplayNext = bChallengeNext = recordingDisabledNextRun = false;
		queued = null;
	}

	/// <summary>
	/// The run is over: the recording stops, and the run's replay keeps its distance (also when
	/// racing a ghost, to tell who won).
	/// </summary>
	public static void NotifyOnGameEnd()
	{
		if (!runEnded && mode != Mode.Playing)
			currentReplay.distance = GameData.travelledDistance;
		runEnded = true;
		recording = false;
	}

	public static void ViewThisReplayNext(Replay replay)
	{
		queued = replay;
		bReplayNext = true;
	}

	public static void ChallengeThisReplayNext(Replay replay)
	{
		queued = replay;
		bChallengeNext = true;
	}

	public static void DisableRecordingNextRun()
	{
		recordingDisabledNextRun = true;
	}
}
