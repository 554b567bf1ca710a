/// <summary>
/// The effect a costume plays when the driver crashes.
/// </summary>
public class CrashEffect
{
	public enum Effect
	{
		None,
		Confetti,
		Fireworks,
		Ghost
	}
}
