using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Torratra.Common
{
    /// <summary>
    /// Where a call is made from, for error records.
    /// </summary>
    public static class CallStack
    {
        /// <summary>
        /// Namespace of the calling method's type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string NS()
        {
            var type = new StackFrame(1).GetMethod()?.DeclaringType;
            return type?.Namespace ?? string.Empty;
        }

        /// <summary>
        /// Name of the calling member.
        /// </summary>
        public static string MN([CallerMemberName] string memberName = "")
        {
            return memberName;
        }

        /// <summary>
        /// Source file of the call.
        /// </summary>
        public static string FPath([CallerFilePath] string filePath = "")
        {
            return filePath;
        }

        /// <summary>
        /// Source line of the call.
        /// </summary>
        public static int LN([CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }
    }
}
