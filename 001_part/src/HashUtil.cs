/*
 * Hashes strings: MD5 through Encryption.MD5Sum, and CRC-32 of the UTF-8 bytes using a lookup
 * table built on first use.
 */
using System.Text;

//////////////////////////////////////////////////////////////////////
// Hash Util: MD5 and CRC32 of strings
//////////////////////////////////////////////////////////////////////

public static class HashUtil
{
	private static uint[] crcTable;

	public static string CalculateMD5Hash(string input)
	{
		return Encryption.MD5Sum(input);
	}

	public static int CalculateCRC32(string input)
	{
		// The table is built once, on the first call. Null input hashes as the empty string, which
		// gives 0.
		if (crcTable == null)
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[i] = c;
			}
			crcTable = table;
		}

		uint crc = 0xFFFFFFFFu;
		foreach (byte b in Encoding.UTF8.GetBytes(input ?? string.Empty))
		{
			crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
		}
		return unchecked((int)(crc ^ 0xFFFFFFFFu));
	}
}
