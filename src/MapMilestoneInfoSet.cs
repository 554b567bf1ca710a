using System;
using UnityEngine;

/// <summary>
/// All milestones on the road, by distance.
/// </summary>
public class MapMilestoneInfoSet : ScriptableObject
{
	static MapMilestoneInfoSet loaded;

	public static MapMilestoneInfoSet instance
	{
		get
		{
			if (loaded == null)
				loaded = Resources.Load<MapMilestoneInfoSet>(Global.ResourceRoot + "/MapMilestoneInfoSet");
			return loaded;
		}
	}

	public MapMilestone[] data;

	/// <summary>
	/// The milestones after fromDist up to toDist.
	/// </summary>
	public MapMilestone[] GetMilestonesInRange(float fromDist, float toDist)
	{
		return Array.FindAll(data, m => m.unlockDistance > fromDist && m.unlockDistance <= toDist);
	}

	/// <summary>
	/// The first milestone beyond the distance, or null.
	/// </summary>
	public MapMilestone GetNextMilestone(float distance)
	{
		MapMilestone next = null;
		foreach (MapMilestone m in data)
			if (m.unlockDistance > distance && (next == null || m.unlockDistance < next.unlockDistance))
				next = m;
		return next;
	}
}
