using System.IO;
using System.IO.Compression;

public static class ZipUtil
{
	/// <summary> Zips the folder's files (paths relative to it) into zipPath, replacing an older zip. </summary>
	public static void CompressFolder(string folder, string zipPath)
	{
		if (File.Exists(zipPath))
		{
			File.Delete(zipPath);
		}
		ZipFile.CreateFromDirectory(folder, zipPath);
	}
}
