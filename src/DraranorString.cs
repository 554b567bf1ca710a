/// <summary>
/// String helpers.
/// </summary>
public static class DraranorString
{
	public static bool Compare(string a, string b)
	{
		return string.Equals(a, b);
	}
}
