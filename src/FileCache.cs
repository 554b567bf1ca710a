using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Files kept between runs in a folder of the app's cache; a new version of the app starts the
/// folder afresh.
/// </summary>
public class FileCache
{
	string folder;

	public FileCache(string folderName, string version)
	{
		folder = Path.Combine(Application.temporaryCachePath, folderName);
		string versionFile = Path.Combine(folder, "version");
		if (!File.Exists(versionFile) || File.ReadAllText(versionFile) != version)
		{
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			Directory.CreateDirectory(folder);
			File.WriteAllText(versionFile, version);
		}
	}

	/// <summary>
	/// True when the file is there and the reader took it.
	/// </summary>
	public bool Load(string fileName, Func<Stream, bool> reader)
	{
		string path = Path.Combine(folder, fileName);
		if (!File.Exists(path))
			return false;
		using (Stream input = File.OpenRead(path))
			return reader(input);
	}

	public void Store(string fileName, Action<Stream> writer)
	{
		using (Stream output = File.Create(Path.Combine(folder, fileName)))
			writer(output);
	}
}
