using System;
using System.Security.Cryptography;

namespace Torratra.Common
{
	//https://msdn.microsoft.com/en-us/library/system.security.cryptography.rsacryptoserviceprovider.aspx

	/// <summary>
	/// Static class that implements the RSA Crypto service provider for creating parameters,
	/// Signing hashed values, and verifing signed data
	/// </summary>
	public static class Rsa
	{
		internal static readonly string Logger = typeof(Rsa).FullName;

		/// <summary>
		/// Returns RSA parameters as xml string
		/// </summary>
		/// <returns>private key string</returns>
		public static string GetNewParameters()
		{
			var rsa = new RSACryptoServiceProvider();
			// true exports the private parameters as well, so this XML holds the whole key pair.
			// Each call creates a new random pair.
			return rsa.ToXmlString(true);
		}

		/// <summary>
		/// Returns only Public portions of RSA parameters as xml string
		/// </summary>
		/// <returns>public key string</returns>
		public static string GetPublicProperties(string rsaXmlParameters)
		{
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString(rsaXmlParameters);
			// false exports only the public modulus and exponent, which can verify but not sign.
			return rsa.ToXmlString(false);
		}

		/// <summary>
		/// Signs the hashed values using the RSA Cryto service provider
		/// </summary>
		/// <param name="hashValue">Hash value to be signed</param>
		/// <param name="xmlRsaParameters">xml parameters </param>
		/// <returns>Signed hashed value or null if there was a problem</returns>
		public static byte[] SignData(byte[] hashValue, string xmlRsaParameters)
		{
			byte[] signedHashValue = null;
			try
			{
				RSACryptoServiceProvider csp = new RSACryptoServiceProvider();
				csp.FromXmlString(xmlRsaParameters);
				RSAPKCS1SignatureFormatter rsaFormatter = new RSAPKCS1SignatureFormatter(csp);
				// hashValue must already be a SHA-1 digest; the formatter signs it as given
				// without hashing again.
				rsaFormatter.SetHashAlgorithm("SHA1");
				signedHashValue = rsaFormatter.CreateSignature(hashValue);
			}
			catch (Exception ex)
			{
				// Any failure, such as bad XML or a public-only key, is logged and returned as
				// null instead of thrown.
				SystemLogger.Exception(Logger, "RsaSignedHash", ex);
			}

			return signedHashValue;
		}

		/// <summary>
		/// Verifies signed data using actual hash value
		/// </summary>
		/// <param name="hashValue">Hashed value of data to be verified </param>
		/// <param name="signedHashValue">Signed data value</param>
		/// <param name="xmlRsaParameters">xml parameters </param>
		/// <returns>true if successful verification, false otherwise or if there was a problem</returns>
		public static bool VerifySignedData(byte[] hashValue, byte[] signedHashValue, string xmlRsaParameters)
		{
			bool isVerified = false;
			try
			{
				RSACryptoServiceProvider csp = new RSACryptoServiceProvider();
				csp.FromXmlString(xmlRsaParameters);
				RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter(csp);
				rsaDeformatter.SetHashAlgorithm("SHA1");
				isVerified = rsaDeformatter.VerifySignature(hashValue, signedHashValue);
			}
			catch (Exception ex)
			{
				// Errors are logged and reported as false, so callers cannot tell a bad signature
				// from bad parameters.
				SystemLogger.Exception(Logger, "RsaSignedHash", ex);
			}

			return isVerified;
		}
	}
}
