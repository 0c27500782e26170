using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Torratra.Common
{
    public static class Sha1Key
    {
        private static readonly SHA1CryptoServiceProvider _cryptoService;

        static Sha1Key()
        {
            _cryptoService = new SHA1CryptoServiceProvider();
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of the text, so results differ from hashing UTF-8 or ASCII bytes
        /// of the same text.
        /// </summary>
        public static string GetHash(string text)
        {
            byte[] data = Encoding.Unicode.GetBytes(text);
            return GetHash(data);
        }

        /// <summary>
        /// Returns 40 uppercase hex digits with the dashes from BitConverter removed.
        /// </summary>
        public static string GetHash(byte[] data)
        {
            byte[] computedHash = _cryptoService.ComputeHash(data);
            return BitConverter.ToString(computedHash).Replace("-", "");
        }

        /// <summary>
        /// The SHA1 hash of the UTF-16 bytes of the text, as signed by Rsa.SignData.
        /// </summary>
        public static byte[] ComputeHash(string text)
        {
            return _cryptoService.ComputeHash(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        /// A Guid made from the first 16 bytes of the text's hash, so the same name always gives
        /// the same Guid.
        /// </summary>
        public static Guid GuidFromString(string text)
        {
            byte[] guidBytes = new byte[16];
            Array.Copy(ComputeHash(text), guidBytes, guidBytes.Length);
            return new Guid(guidBytes);
        }

        /// <summary>
        /// The unmanaged copy is zeroed and freed in finally even if conversion throws; an empty
        /// secure string yields an empty hash.
        /// </summary>
        public static string GetHash(SecureString secureString)
        {
            string hash = string.Empty;
            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            string str;
            try
            {
                str = Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
            if (!string.IsNullOrEmpty(str))
            {
                hash = GetHash(str);
            }
            return hash;
        }
    }
}
