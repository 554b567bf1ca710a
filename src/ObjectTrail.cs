/// <summary>
/// The trail a costume leaves behind the flying driver.
/// </summary>
public class ObjectTrail
{
	public enum Trail
	{
		None,
		Sparkles,
		Rainbow,
		Smoke
	}
}
