/*
 * Records one application error at a time and reports it three ways. SetError captures the first
 * error's code, message and caller location and sends a one-line summary to SystemLogger.Fatal.
 * LogError appends a block of those details to LogError.txt in a machine-wide errors folder, and
 * ShowError opens a message box. Later SetError calls are ignored until CleanError resets the
 * state. The expected order is SetError, then LogError or LogException, then CleanError before the
 * object is reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using Torratra.Common;

namespace Torratra.DataTypes
{
    public class ERR
    {
        /// <summary>
        /// IsAnError starts false by its default value. When LogAll is true, LogError writes even
        /// if IsLogged is already set.
        /// </summary>
        public ERR(bool logAll = false)
        {
            ErrorCode = ErrorCodeEnum.NotAnError;
            ErrorMessage = "Not An Error";
            ErrorLineNumber = -1;
            ErrorStack = new List<string>();
            IsLogged = false;
            LogAll = logAll;
        }

        public bool LogAll
        {
            get;
            set;
        }

        public bool IsAnError
        {
            get;
            set;
        }

        public ErrorCodeEnum ErrorCode
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        public string ErrorMemberName
        {
            get;
            set;
        }

        public string ErrorFilePath
        {
            get;
            set;
        }

        public int ErrorLineNumber
        {
            get;
            set;
        }

        /// <summary>
        /// LogError joins these entries with ", " and writes them just before the exception text.
        /// </summary>
        public List<string> ErrorStack
        {
            get;
            set;
        }

        public bool IsLogged
        {
            get;
            set;
        }

        /// <summary>
        /// Unless they are passed explicitly, the compiler fills errorMemberName, errorFilePath and
        /// errorLineNumber from the call site, so callers normally give only the code and the
        /// message.
        /// </summary>
        public void SetError(ErrorCodeEnum errorCode, string errorMessage = "", 
            [CallerMemberName] string errorMemberName = "",
            [CallerFilePath] string errorFilePath = "",
            [CallerLineNumber] int errorLineNumber = -1)
        {
            // We only handle the first error encountered.
            // We expect that you will deal with it and call LogError()
            if (IsAnError)
                return;

            IsAnError = true;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            ErrorMemberName = errorMemberName;
            ErrorFilePath = errorFilePath;
            ErrorLineNumber = errorLineNumber;

            SystemLogger.Fatal("Error",
                $"[{ErrorMessage}] [{ErrorMemberName}] [{ErrorFilePath}] [{ErrorLineNumber}] ");
        }

        /// <summary>
        /// Clears the captured fields so that the next SetError is recorded. ErrorStack and
        /// IsLogged are left as they are.
        /// </summary>
        public void CleanError()
        {
            if (!IsAnError)
                return;
            IsAnError = false;
            ErrorCode = ErrorCodeEnum.NotAnError;
            ErrorMessage = "Not An Error";
            ErrorMemberName = string.Empty;
            ErrorFilePath = string.Empty;
            ErrorLineNumber = -1;
        }

        public void ShowError()
        {
            // Shows whatever is currently stored in a modal message box, including the "Not An
            // Error" defaults if nothing was set.
            MessageBox.Show("Error at line: " + ErrorLineNumber + "\n\nError Name: (" + ErrorMemberName + ")\n\nError Message: " + ErrorMessage);
        }

        public void LogError(string exceptionMessage = null)
        {
            // There is nothing to write unless SetError, or a direct assignment, has set a real
            // error code.
            if (ErrorCode == ErrorCodeEnum.NotAnError)
                return;
            // LogError does not set IsLogged itself, so this check only stops writing when the
            // flag was set elsewhere and LogAll is false.
            if (!LogAll && IsLogged)
                return;

            var success = false;
            string exMsgTxt = "";
            if (exceptionMessage != null)
            {
                exMsgTxt = exceptionMessage;
            }

            //there are ten chances to log the error
            for (int i = 0; i < 10; i++)
            {
                // Makes up to ten attempts, each opening the file in append mode. Any exception,
                // such as the file being held by another writer, is swallowed and retried after a
                // 10 ms pause, so a write that keeps failing gives up silently after about 100 ms
                // of sleeping.
                try
                {
                    var exStackTxt = new StringBuilder();
                    foreach (string str in ErrorStack)
                    {
                        exStackTxt.Append(str + ", ");
                    }
                    // The folder comes from GetSettingsFolderLocation, which creates it if it is
                    // missing. AutoFlush together with Close puts the whole block on disk before
                    // success is set.
                    var sw = new StreamWriter(Path.Combine(GetSettingsFolderLocation(), "LogError.txt"), true) { AutoFlush = true };
                    sw.WriteLine(Environment.NewLine + "!!!!!-----!!!!!" + Environment.NewLine + Environment.NewLine +
                                 "Time: " + DateTime.Now
                                 + Environment.NewLine
                                 + "Error Code: " + ErrorCode
                                 + Environment.NewLine
                                 + "Message: " + ErrorMessage
                                 + Environment.NewLine
                                 + "InceptionMember: " + ErrorMemberName
                                 + Environment.NewLine
                                 + "ErrorFilePath: " + ErrorFilePath
                                 + Environment.NewLine
                                 + "ErrorLineNumber: " + ErrorLineNumber
                                 + Environment.NewLine
                                 + "ExceptionMessage: " + exStackTxt + exMsgTxt
                    );
                    sw.Close();
                    success = true;

                }
                catch (Exception)
                {
                    // ignored
                }

                if (success)
                    break;
                else
                    Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Builds the text from the exception's message plus its inner exception's message and
        /// stack. With no inner exception the access throws and the catch leaves that part empty,
        /// giving for example "\nException: Timeout\nStack: ". Because the text goes through
        /// LogError, nothing is written unless an error code is already set.
        /// </summary>
        public void LogException(Exception pException)
        {
            var exInnerMessage = "";
            try
            {
                exInnerMessage = ">> Inner Exception Msg: " + pException.InnerException.Message +
                                 ">> Inner Exception Stack: " + pException.InnerException.StackTrace;
            }
            catch (Exception)
            {
                // ignored
            }

            LogError("\nException: " + pException.Message + "\nStack: " + exInnerMessage);
        }

        /// <summary>
        /// Joins the common application data folder with two fixed folder names.
        /// Directory.CreateDirectory builds any missing levels, so the returned path exists
        /// whenever this call succeeds.
        /// </summary>
        public static string GetSettingsFolderLocation()
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine("CYMENEX", "errors"));
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
