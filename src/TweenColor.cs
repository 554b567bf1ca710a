using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tweens the colour of the graphic on its object.
/// </summary>
public class TweenColor : BaseTween
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void Apply(float factor)
	{
		GetComponent<Graphic>().color = Color.LerpUnclamped(from, to, factor);
	}
}
