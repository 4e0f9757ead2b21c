/*
 * Reads, writes and checks files by name under Application.persistentDataPath, and keeps an
 * installation id there. CheckInstalation compares the stored id with the given one. When the file
 * is missing or the ids differ, it overwrites the file and returns false, so later calls with the
 * same id return true.
 */
using System.IO;
using System.Xml;
using UnityEngine;

//////////////////////////////////////////////////////////////////////
// Login File Util: the files of the login under persistentDataPath
//////////////////////////////////////////////////////////////////////

public static class LoginFileUtil
{
	private const string installationFileName = "installation.id";

	public static bool CheckFileExistance(string path)
	{
		return File.Exists(path);
	}

	public static bool CheckFileExistanceAtPersistent(string fileName)
	{
		return File.Exists(Path.Combine(Application.persistentDataPath, fileName));
	}

	public static byte[] ReadFileAtPersistent(string fileName)
	{
		return File.ReadAllBytes(Path.Combine(Application.persistentDataPath, fileName));
	}

	public static void SaveFileAtPersistent(byte[] content, string fileName)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		// Any subdirectory in fileName is created first, because WriteAllBytes needs the folder to
		// exist.
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, content);
	}

	public static string GetStringFromXmlDocument(XmlDocument document)
	{
		return document.OuterXml;
	}

	// False the first time the application runs on this device, and records the installation.
	public static bool CheckInstalation(string uniqueId)
	{
		string path = Path.Combine(Application.persistentDataPath, installationFileName);
		// Only an exact text match counts; any other id is treated as a new installation and
		// replaces the stored one.
		if (File.Exists(path) && File.ReadAllText(path) == uniqueId)
		{
			return true;
		}
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(path, uniqueId);
		return false;
	}
}
