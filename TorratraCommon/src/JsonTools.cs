/*
 * Converts between objects and indented JSON text with Json.NET, and reads and writes that text to
 * files. Failures are caught and logged through SystemLogger.Exception at Fatal level, so the
 * caller gets a fallback instead of an exception. Reading falls back to default(T), serializing to
 * an empty string, and writing a file to false. SerializeFile uses Serialize's empty-string
 * fallback to decide whether to write.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torratra.Common
{
    public static class JsonTools
    {
        /// <summary>
        /// Passed as the NLog logger name, so it appears in each logged line.
        /// </summary>
        private const string _logger = "Torratra.Common.JsonTools";

        public static T Deserialize<T>(this string data)
        {
            // This default is returned for malformed or null text, so "{" yields null for a class
            // type and 0 for an int.
            T value = default(T);
            try
            {
                value = JsonConvert.DeserializeObject<T>(data);
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, SystemLogger.MemberLocation(), ex);
            }
            return value;
        }

        public static T DeserializeFile<T>(string fileName)
        {
            T value = default(T);
            try
            {
                // A missing file is not treated as an error: it returns default(T) and logs
                // nothing.
                if (File.Exists(fileName))
                {
                    value = Deserialize<T>(File.ReadAllText(fileName));
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, SystemLogger.MemberLocation(), ex);
            }
            return value;
        }

        public static string Serialize<T>(T data)
        {
            string serializedData = string.Empty;
            try
            {
                serializedData = JsonConvert.SerializeObject(data, Formatting.Indented);
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, SystemLogger.MemberLocation(), ex);
            }
            return serializedData;
        }

        /// <summary>
        /// Serializes like Serialize but leaves out members whose value is null.
        /// </summary>
        public static string SerializeNull<T>(T data)
        {
            string serializedData = string.Empty;
            try
            {
                serializedData = JsonConvert.SerializeObject(data, Formatting.Indented,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, SystemLogger.MemberLocation(), ex);
            }
            return serializedData;
        }

        /// <summary>
        /// True when the text parses as a JSON object or array; empty text and plain values are
        /// not valid.
        /// </summary>
        public static bool IsValidJsonString(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return false;
            }
            string text = data.Trim();
            // The bracket check turns down plain values such as 42 before any parsing is done. "{
            // }" passes the check and then parses.
            if (!(text.StartsWith("{") && text.EndsWith("}")) && !(text.StartsWith("[") && text.EndsWith("]")))
            {
                return false;
            }
            try
            {
                JToken.Parse(text);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        public static bool SerializeFile<T>(T data, string fileName)
        {
            bool result = false;
            try
            {
                string serializedData = Serialize(data);
                // An empty string means Serialize failed, so nothing is written and false is
                // returned. A successful write replaces any existing file.
                if (!string.IsNullOrEmpty(serializedData))
                {
                    File.WriteAllText(fileName, serializedData);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, SystemLogger.MemberLocation(), ex);
            }

            return result;
        }

    }
}
