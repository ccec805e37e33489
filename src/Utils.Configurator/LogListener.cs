/*
 * Reports an exception to the user and to trace output. LogException shows the message in an error
 * box, owned by the given window when one is passed, then hands the exception to WriteToLogFile,
 * which writes a timestamp, message and stack trace, then walks the inner-exception chain.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PelsaVik.Utils.Config
{
    public static class ErrorHandling
    {
        public static void LogException(IWin32Window owner, System.Exception ex)
        {
            if (ex != null)
            {
                // The box caption is taken from the entry assembly's description attribute, so it
                // names the running program rather than this library.
                AssemblyDescriptionAttribute asmMetas = (AssemblyDescriptionAttribute)Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true).First();

                if (owner == null)
                {
                    MessageBox.Show(ex.Message, asmMetas.Description, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(owner, ex.Message, asmMetas.Description, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                WriteToLogFile(ex);
            }
        }

        public static void WriteToLogFile(System.Exception ex)
        {
            var strBuilder = new System.Text.StringBuilder();
            // ex may be null here, and the null-conditional operators then leave the message and
            // stack trace blank instead of throwing.
            strBuilder.AppendLine(System.Environment.NewLine + System.DateTime.Now.ToString());
            strBuilder.AppendLine(string.Format("Exception: {0}", ex?.Message));
            strBuilder.AppendLine(string.Format("Stack Trace: {0}", ex?.StackTrace));
            Trace.Write(strBuilder.ToString());
            WriteInnerExceptionIntoLog(ex);
        }

        private static void WriteInnerExceptionIntoLog(System.Exception ex)
        {
            // Recursion stops at the first exception with no inner one, so a chain A, B, C writes
            // the messages of B and C, one line each.
            if (ex != null && ex.InnerException != null)
            {
                Trace.WriteLine(string.Format("Inner Exception: {0}", ex.InnerException.Message));
                WriteInnerExceptionIntoLog(ex.InnerException);
            }
        }
    }
}
