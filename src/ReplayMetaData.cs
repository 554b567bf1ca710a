/// <summary>
/// What a leaderboard lists of a shared replay: who drove it, how far, and its place.
/// </summary>
public class ReplayMetaData
{
	public string name;
	public float distance;
	public int rank;

	public string GetName()
	{
		return name;
	}

	public string GetDistance()
	{
		return distance.ToString("F0") + "m";
	}

	public string GetRank()
	{
		return "#" + rank;
	}
}
