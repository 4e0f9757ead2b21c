using System;
using System.Security.Cryptography;
using System.Text;

//////////////////////////////////////////////////////////////////////
// Login Encryption: AES, hex, SHA1, CRC6 and the signature check used
// by the login and the validation files
//////////////////////////////////////////////////////////////////////

public static class LoginEncryption
{
	public static byte[] EncryptStringToBytes_Aes(string plainText, byte[] key, byte[] iv)
	{
		return Encryption.EncryptAES(plainText, key, iv);
	}

	public static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] key, byte[] iv)
	{
		return Encryption.DecryptAES(cipherText, key, iv, Encoding.UTF8);
	}

	public static byte[] DecryptBytesFromBytes_Aes(byte[] cipherText, byte[] key, byte[] iv)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			aes.IV = iv;
			using (ICryptoTransform transform = aes.CreateDecryptor())
			{
				return transform.TransformFinalBlock(cipherText, 0, cipherText.Length);
			}
		}
	}

	public static byte[] GetByteArrayFromHexString(string hex)
	{
		return Convert.FromHexString(hex);
	}

	public static string GetHexStringFromBytes(byte[] bytes)
	{
		return Convert.ToHexString(bytes);
	}

	public static byte[] GetSHA1Bytes(string input)
	{
		return SHA1.HashData(Encoding.UTF8.GetBytes(input));
	}

	public static string GetSHA1String(string input)
	{
		return GetHexStringFromBytes(GetSHA1Bytes(input));
	}

	// CRC-6 (polynomial x^6 + x + 1) of the ASCII text, crossed with the check value:
	// zero when the check value is the text's CRC.
	public static int CalculateCRC6(string input, byte check)
	{
		int crc = 0;
		foreach (byte b in Encoding.ASCII.GetBytes(input))
		{
			for (int bit = 7; bit >= 0; bit--)
			{
				int top = ((crc >> 5) & 1) ^ ((b >> bit) & 1);
				crc = (crc << 1) & 0x3F;
				if (top != 0)
				{
					crc ^= 0x03;
				}
			}
		}
		return crc ^ (check & 0x3F);
	}

	// The public key is a PUBLICKEYBLOB (BLOBHEADER, "RSA1", bit length, exponent, modulus) and the
	// signature a SHA1 PKCS#1 signature, both little-endian as CryptoAPI writes them.
	public static bool RSACheckSignedData(byte[] data, byte[] signature, byte[] publicKey)
	{
		if (publicKey == null || publicKey.Length < 20 || Encoding.ASCII.GetString(publicKey, 8, 4) != "RSA1")
		{
			return false;
		}
		int byteLength = BitConverter.ToInt32(publicKey, 12) / 8;
		if (publicKey.Length < 20 + byteLength)
		{
			return false;
		}
		byte[] exponent = BitConverter.GetBytes(BitConverter.ToUInt32(publicKey, 16));
		byte[] modulus = new byte[byteLength];
		Array.Copy(publicKey, 20, modulus, 0, byteLength);
		Array.Reverse(exponent);
		Array.Reverse(modulus);
		byte[] bigEndianSignature = (byte[])signature.Clone();
		Array.Reverse(bigEndianSignature);
		try
		{
			using (RSA rsa = RSA.Create())
			{
				rsa.ImportParameters(new RSAParameters { Modulus = modulus, Exponent = exponent });
				return rsa.VerifyData(data, bigEndianSignature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
			}
		}
		catch (CryptographicException)
		{
			return false;
		}
	}
}
