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
