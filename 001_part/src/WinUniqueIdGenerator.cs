/*
 * Returns the MD5 of the first existing machine-id file's trimmed contents, or of
 * Environment.MachineName when neither file exists.
 */
using System;
using System.IO;

//////////////////////////////////////////////////////////////////////
// Win Unique Id Generator: a stable id of this machine
//////////////////////////////////////////////////////////////////////

public static class WinUniqueIdGenerator
{
	public static string GetUniqueId()
	{
		string machine = Environment.MachineName;
		foreach (string path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
		{
			if (File.Exists(path))
			{
				machine = File.ReadAllText(path).Trim();
				break;
			}
		}
		return Encryption.MD5Sum(machine);
	}
}
