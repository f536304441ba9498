/*
 * Encrypts strings with AES under one fixed built-in key, giving Base64 of a random IV followed by
 * the ciphertext. Decrypt reads the IV back from those first bytes, and IsEncrypted only reports
 * whether Decrypt runs without throwing.
 */
using System.Security.Cryptography;

namespace ValroVo.Agent.Domain.Core.Common.Helpers;

public static class StringCryptographyHelper
{
	// Note: Most secure solution would be to save the key at the Windows Certificate Store :)
	private const string CryptoKey = "SZ4ZmmE5iR1pgc+u86Sugcuy3kWD0dz5Xp30+ESBgIM=";

	public static string Encrypt(string value)
	{
		using var aes = Aes.Create();
		aes.Key = Convert.FromBase64String(CryptoKey);

		using var memoryStream = new MemoryStream();

		memoryStream.Write(aes.IV, 0, aes.IV.Length);

		// The writer must be disposed before ToArray so the final padded block reaches the stream.
		using (var cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
		using (var writer = new StreamWriter(cryptoStream))
		{
			writer.Write(value);
		}

		return Convert.ToBase64String(memoryStream.ToArray());
	}

	public static string Decrypt(string value)
	{
		var buffer = Convert.FromBase64String(value);

		using var aes = Aes.Create();

		var key = Convert.FromBase64String(CryptoKey);
		// The fresh aes.IV is used here only for its length, which is 16 bytes for AES.
		var iv = new byte[aes.IV.Length];

		using var memoryStream = new MemoryStream(buffer);

		memoryStream.Read(iv, 0, iv.Length);

		using var cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read);
		using var reader = new StreamReader(cryptoStream);

		return reader.ReadToEnd();
	}

	public static bool IsEncrypted(string value)
	{
		try
		{
			Decrypt(value);
			return true;
		}
		catch
		{
			return false;
		}
	}
}
