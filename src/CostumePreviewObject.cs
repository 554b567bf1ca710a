/// <summary>
/// Pooled costume preview: Skin passes the index to the child costume, and the Pivot component
/// controls interaction and the resting angle.
/// </summary>
public class CostumePreviewObject : ItemPreviewObject
{
	PlayerCostume costume;
	Pivot pivot;


	public override void Initialize()
	{
		costume = GetComponentInChildren<PlayerCostume>();
		pivot = GetComponent<Pivot>();
	}


	public override void Skin(int index)
	{
		costume.SetCostume(index);
	}


	public void SetInteractible(bool on)
	{
		pivot.interactable = on;

		if (!on) pivot.Rest();
	}

	public void SetRestAngle(float angle)
	{
		pivot.restAngle.y = angle;
	}
}
