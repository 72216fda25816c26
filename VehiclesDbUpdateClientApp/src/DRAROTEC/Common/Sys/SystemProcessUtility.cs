using System;
using System.Diagnostics;
using System.Text;

namespace DRAROTEC.Common.Sys
{
    public static class SystemProcessUtility
    {
        /// <summary>
        /// Where StartProcess reports a failure.
        /// </summary>
        public enum MessageMode
        {
            None,
            Console
        }

        /// <summary>
        /// Starts the process and, when asked, waits for it; its standard error, when redirected,
        /// is gathered into errors. Returns false when the process cannot start or ends with a
        /// non-zero exit code, and reports that per messageMode.
        /// </summary>
        public static bool StartProcess(ProcessStartInfo psi, bool waitForExit, MessageMode messageMode, StringBuilder errors)
        {
            bool succeeded;
            try
            {
                using (Process process = Process.Start(psi))
                {
                    if (!waitForExit)
                        return true;
                    if (psi.RedirectStandardError)
                        errors.Append(process.StandardError.ReadToEnd());
                    process.WaitForExit();
                    succeeded = process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                errors.Append(ex.Message);
                succeeded = false;
            }
            if (!succeeded && messageMode == MessageMode.Console)
                Console.Error.WriteLine("{0}: {1}", psi.FileName, errors);
            return succeeded;
        }
    }
}
