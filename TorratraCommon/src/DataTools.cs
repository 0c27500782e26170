/*
 * Reads an existing file whole into a new byte array and closes it before returning. FileMode.Open
 * makes a missing file throw FileNotFoundException.
 */
using System.IO;

namespace Torratra.Common
{
    public static class DataTools
    {
        public static byte[] ExtractBytesFromFile(string filePath)
        {
            byte[] bytes;
            using (FileStream fs = File.Open(filePath, FileMode.Open))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    int byteLength = (int)br.BaseStream.Length;
                    bytes = new byte[byteLength];
                    br.ReadBytes(byteLength).CopyTo(bytes, 0);
                }
            }

            return bytes;
        }
    }
}
