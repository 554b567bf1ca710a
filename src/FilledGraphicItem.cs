using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A panel whose images and texts are filled in one call: the i-th value goes to the i-th graphic
/// added (a Sprite to an Image, a string to a Text).
/// </summary>
public class FilledGraphicItem
{
	public Transform transform;

	List<Graphic> graphics = new List<Graphic>();

	public FilledGraphicItem(Transform root)
	{
		transform = root;
	}

	public bool active
	{
		get { return transform.gameObject.activeSelf; }
	}

	public void AddGraphic(Graphic graphic)
	{
		graphics.Add(graphic);
	}

	public void FillGraphics(params object[] values)
	{
		for (int i = 0; i < values.Length && i < graphics.Count; i++)
		{
			Image image = graphics[i] as Image;
			if (image != null)
				image.sprite = values[i] as Sprite;
			else
				((Text)graphics[i]).text = values[i] as string;
		}
	}

	public void SetActive(bool on)
	{
		transform.gameObject.SetActive(on);
	}
}
