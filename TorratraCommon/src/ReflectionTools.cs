/*
 * Reads resources embedded in an assembly as bytes or text, or copies one to a file. When a
 * resource name isn't found, GetManifestResourceStream returns null, which gives null bytes or an
 * empty string. Other failures are logged and give the same fallbacks.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Torratra.Common
{
    public static class ReflectionTools
    {
        private const string _logger = "Torratra.Common.ReflectionTools";

        public static byte[] ExtractData(Assembly assembly, string resource)
        {
            byte[] buffer = null;
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                {
                    if (stream != null)
                    {
                        // The whole resource goes into one array sized from the stream length.
                        int length = (int)stream.Length;
                        buffer = new byte[length];
                        stream.Read(buffer, 0, length);
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, SystemLogger.MemberLocation(), ex);
            }
            return buffer;
        }

        public static string ExtractTextFile(Assembly assembly, string resource)
        {
            string value = string.Empty;
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                {
                    if (stream != null)
                    {
                        // StreamReader decodes as UTF-8 unless the resource starts with a byte
                        // order mark for another encoding.
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            value = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, SystemLogger.MemberLocation(), ex);
            }

            return value;
        }

        public static bool ExtractToFile(Assembly assembly, string resource, string file)
        {
            bool result = false;
            try
            {
                // A missing resource gives null here, which makes WriteAllBytes throw. The
                // exception is caught and logged, and false is returned with no file written.
                byte[] file_contents = ExtractData(assembly, resource);
                File.WriteAllBytes(file, file_contents);
                result = true;
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, SystemLogger.MemberLocation(), ex);
            }

            return result;
        }

    }
}
