// Stand-in for the Common.Cryptography AES helper that encrypts the save files (real AES through System.Security.Cryptography).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Cryptography
{
	/// <summary>
	/// AES-256-CBC with a random IV and an HMAC-SHA256 tag. Both keys come from SHA-512 of the key
	/// string. The output is Base64 of IV + cipher text + tag. Decrypt throws CryptographicException
	/// when the key is wrong or the text was altered.
	/// </summary>
	public static class AES
	{
		private const int IV_SIZE = 16;
		private const int TAG_SIZE = 32;

		public static string Encrypt(string plain, string key)
		{
			byte[] encKey, macKey;
			deriveKeys(key, out encKey, out macKey);
			using (Aes aes = Aes.Create()) {
				aes.Key = encKey;
				aes.GenerateIV();
				byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV, PaddingMode.PKCS7);
				byte[] output = new byte[IV_SIZE + cipher.Length + TAG_SIZE];
				Buffer.BlockCopy(aes.IV, 0, output, 0, IV_SIZE);
				Buffer.BlockCopy(cipher, 0, output, IV_SIZE, cipher.Length);
				byte[] tag = HMACSHA256.HashData(macKey, new ReadOnlySpan<byte>(output, 0, IV_SIZE + cipher.Length));
				Buffer.BlockCopy(tag, 0, output, IV_SIZE + cipher.Length, TAG_SIZE);
				return Convert.ToBase64String(output);
			}
		}

		public static string Decrypt(string cipherText, string key)
		{
			byte[] input;
			try {
				input = Convert.FromBase64String(cipherText);
			} catch (FormatException e) {
				throw new CryptographicException("the encrypted text is not Base64", e);
			}
			if (input.Length < IV_SIZE + TAG_SIZE + 16) {
				throw new CryptographicException("the encrypted text is too short");
			}
			byte[] encKey, macKey;
			deriveKeys(key, out encKey, out macKey);
			int cipherLength = input.Length - IV_SIZE - TAG_SIZE;
			byte[] tag = HMACSHA256.HashData(macKey, new ReadOnlySpan<byte>(input, 0, IV_SIZE + cipherLength));
			if (!CryptographicOperations.FixedTimeEquals(tag, new ReadOnlySpan<byte>(input, IV_SIZE + cipherLength, TAG_SIZE))) {
				throw new CryptographicException("wrong key or altered data");
			}
			using (Aes aes = Aes.Create()) {
				aes.Key = encKey;
				byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(input, IV_SIZE, cipherLength),
					new ReadOnlySpan<byte>(input, 0, IV_SIZE), PaddingMode.PKCS7);
				return Encoding.UTF8.GetString(plain);
			}
		}

		private static void deriveKeys(string key, out byte[] encKey, out byte[] macKey)
		{
			byte[] hash = SHA512.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
			encKey = new byte[32];
			macKey = new byte[32];
			Buffer.BlockCopy(hash, 0, encKey, 0, 32);
			Buffer.BlockCopy(hash, 32, macKey, 0, 32);
		}
	}
}
