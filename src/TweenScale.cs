using UnityEngine;

/// <summary>
/// Tweens its object's scale.
/// </summary>
public class TweenScale : BaseTween
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void Apply(float factor)
	{
		transform.localScale = Vector3.LerpUnclamped(from, to, factor);
	}
}
