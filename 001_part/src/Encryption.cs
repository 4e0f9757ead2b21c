/*
 * Provides an MD5 hex digest of a UTF-8 string, plus AES encryption and decryption of text with a
 * key and IV supplied by the caller. Both AES methods return null for null or empty inputs instead
 * of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class Encryption
{
	public static string MD5Sum(string strToEncrypt)
	{
		UTF8Encoding uTF8Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
		byte[] bytes = uTF8Encoding.GetBytes(strToEncrypt);
		HashAlgorithm hashAlgorithm = new MD5CryptoServiceProvider();
		byte[] array = hashAlgorithm.ComputeHash(bytes);
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < array.Length; i++)
		{
			// Each byte becomes two lowercase hex digits; for example, 0x0A gives "0a", and a
			// 16-byte digest gives 32 characters.
			stringBuilder.Append(Convert.ToString(array[i], 16).PadLeft(2, '0'));
		}
		return stringBuilder.ToString().PadLeft(32, '0');
	}

	public static byte[] EncryptAES(string plainText, byte[] Key, byte[] IV)
	{
		if (string.IsNullOrEmpty(plainText) || IsNullOrEmpty(Key) || IsNullOrEmpty(IV))
		{
			// A null or empty input of any kind gives null, not an exception.
			return null;
		}
		using (AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider())
		{
			aesCryptoServiceProvider.Key = Key;
			aesCryptoServiceProvider.IV = IV;
			ICryptoTransform transform = aesCryptoServiceProvider.CreateEncryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV);
			using MemoryStream memoryStream = new MemoryStream();
			using CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			// Disposing the writer flushes the CryptoStream and writes the final padded block
			// before ToArray reads the buffer. The writer encodes as UTF-8, so decrypting needs a
			// matching encoding.
			using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
			{
				streamWriter.Write(plainText);
			}
			return memoryStream.ToArray();
		}
	}

	public static string DecryptAES(byte[] cipherText, byte[] Key, byte[] IV, Encoding encoding)
	{
		if (IsNullOrEmpty(cipherText) || IsNullOrEmpty(Key) || IsNullOrEmpty(IV))
		{
			return null;
		}
		using (AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider())
		{
			aesCryptoServiceProvider.Key = Key;
			aesCryptoServiceProvider.IV = IV;
			ICryptoTransform transform = aesCryptoServiceProvider.CreateDecryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV);
			using MemoryStream stream = new MemoryStream(cipherText);
			using CryptoStream stream2 = new CryptoStream(stream, transform, CryptoStreamMode.Read);
			using StreamReader streamReader = new StreamReader(stream2, encoding);
			// A wrong key or IV, or corrupted data, usually throws a CryptographicException here
			// during padding removal.
			return streamReader.ReadToEnd();
		}
	}

	private static bool IsNullOrEmpty(byte[] bytes)
	{
		return bytes == null || (bytes != null && bytes.Length == 0);
	}
}
