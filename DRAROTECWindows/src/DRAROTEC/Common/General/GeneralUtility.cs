using System.Runtime.InteropServices;

namespace DRAROTEC.Common.General
{
    public static class GeneralUtility
    {
        /// <summary>
        /// CLIPBRD_E_CANT_OPEN: another program holds the clipboard open.
        /// </summary>
        private const int CLIPBRD_E_CANT_OPEN = unchecked((int)0x800401D0);

        /// <summary>
        /// True when the COM error is the clipboard's "cannot open", which is worth a retry.
        /// </summary>
        public static bool IsOpenClipboardFailed(COMException ex)
        {
            return ex.ErrorCode == CLIPBRD_E_CANT_OPEN;
        }
    }
}
