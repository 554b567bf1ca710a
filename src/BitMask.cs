/// <summary>
/// A growable set of flags by index; the default value is empty.
/// </summary>
public struct BitMask
{
	ulong[] words;

	public bool Has(int index)
	{
		int word = index / 64;
		return words != null && word < words.Length && (words[word] & (1UL << (index % 64))) != 0;
	}

	public void Set(int index, bool value)
	{
		int word = index / 64;
		if (words == null || word >= words.Length)
			System.Array.Resize(ref words, word + 1);
		if (value)
			words[word] |= 1UL << (index % 64);
		else
			words[word] &= ~(1UL << (index % 64));
	}
}
