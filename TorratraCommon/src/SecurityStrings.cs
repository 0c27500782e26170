/*
 * Supplies the fixed password that ZippingTools uses to encrypt and open firmware package
 * archives.
 */
namespace Torratra.Common
{
    public static class SecurityStrings
    {
        public static string FirmwarePackage
        {
            get { return EncryptedFirmwarePackageFileExtention; }
        }

        private const string EncryptedFirmwarePackageFileExtention = "TorratraFirmware~";
    }
}
