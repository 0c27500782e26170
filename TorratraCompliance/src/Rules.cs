using System;
using System.Linq;

namespace Torratra.Compliance
{
    /// <summary>
    /// Validation rules for text the user enters in compliance records.
    /// </summary>
    public static class Rules
    {
        private const string _fileNameUnsafe = "\\/:*?\"<>|";

        /// <summary>
        /// A generic name (sample, operating procedure, user) is valid when it is not blank and
        /// holds no character that a Windows file name cannot hold, since names become file names
        /// on export.
        /// </summary>
        public static Func<string, bool> ValidateGenericName { get; } =
            name => !string.IsNullOrWhiteSpace(name) && !name.Any(c => char.IsControl(c) || _fileNameUnsafe.IndexOf(c) >= 0);
    }
}
