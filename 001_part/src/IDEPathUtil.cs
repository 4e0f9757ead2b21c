/*
 * Provides string helpers for forward-slash paths and a helper that creates the folder a file path
 * points into.
 */
using System.IO;

public class IDEPathUtil
{
	public static string RemoveTrailingSlash(string input)
	{
		if (input.EndsWith("/"))
		{
			return input.Substring(0, input.Length - 1);
		}
		return input;
	}

	public static string RemoveStartingSlash(string input)
	{
		if (input.StartsWith("/"))
		{
			return input.Substring(1, input.Length - 1);
		}
		return input;
	}

	public static string ReplaceBackslashWithForwardSlash(string input)
	{
		return input.Replace("\\", "/");
	}

	public static void CreateDirectoryForFile(string filePath)
	{
		string fileName = Path.GetFileName(filePath);
		// Removes the file name to leave its folder; for example, "a/b/c.txt" gives "a/b/". A bare
		// file name leaves an empty string, and nothing is created.
		string text = filePath.Remove(filePath.IndexOf(fileName), fileName.Length);
		if (text.Length > 0 && !Directory.Exists(text))
		{
			Directory.CreateDirectory(text);
		}
	}
}
