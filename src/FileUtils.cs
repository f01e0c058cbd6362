/*
 * Lists a directory's file paths, or returns an empty array when the directory does not exist.
 */
using System.IO;
using UnityEngine.Networking;

public static class FileUtils
{
	public static string[] GetFilesInDirectoryOrEmpty(string path)
	{
		if (Directory.Exists(path)) {
			return Directory.GetFiles(path);
		}
		return new string[]{};
	}
}
