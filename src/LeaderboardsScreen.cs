/*
 * Declares a MonoBehaviour whose only member is an empty public constructor.
 */
using UnityEngine;

public class LeaderboardsScreen : MonoBehaviour
{
	public LeaderboardsScreen()
	{		
	}
}
