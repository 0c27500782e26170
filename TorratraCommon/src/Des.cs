using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Torratra.Common
{
	/// <summary>
	/// Implements DES Crypto service provider
	/// </summary>
	public static class Des
	{
		/// <summary>
		/// Returns the encrypted byte array from a string and byte array using the DES encryption algorithm
		/// </summary>
		/// <param name="key">the string value of the imei</param>
		/// <param name="data">the hashed string of the license xml file</param>
		/// <returns>the encrypted byte array of the hashed license string</returns>
		public static byte[] LicenseEncrypt(string key, byte[] data)
		{
			byte[] dataEncrypted;
			// DES needs an 8-byte key, so the eight characters taken below must each encode to one
			// UTF-8 byte.
			var DES = new DESCryptoServiceProvider();
			// CBC Mode is required for DES Encryption
			DES.Mode = CipherMode.CBC;
			// 8 bytes Initialization Vector needed for Cbc mode.

			// IV must be the same between decryptor and encryptor
			var initializationVector = new byte[] { 0xA0, 0x0B, 0xC0, 0x0D, 0x10, 0x08, 0x80, 0x06 };
			DES.IV = initializationVector;

			// Parse the data to only get access to the first 8 chars of key
			var trimmedFingerprint = Sha1Key.GetHash(key).ToLower().ToList().Take(8).ToArray();

			// Must use first eight chars of imei string as the key
			DES.Key = Encoding.UTF8.GetBytes(trimmedFingerprint);

			// Create an encryptor
			using (var encryptor = DES.CreateEncryptor())
			{
				// Complete the encryption of the data
				dataEncrypted = encryptor.TransformFinalBlock(data, 0, data.Length);
			}

			return dataEncrypted;
		}

	}
}
