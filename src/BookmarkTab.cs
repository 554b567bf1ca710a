using UnityEngine;

/// <summary>
/// A garage bookmark: the set it jumps to and the animator that lights it.
/// </summary>
public class BookmarkTab
{
	public int index;
	public bool locked;
	public Animator animator;

	public BookmarkTab(int index, bool locked, Animator animator)
	{
		this.index = index;
		this.locked = locked;
		this.animator = animator;
	}
}
