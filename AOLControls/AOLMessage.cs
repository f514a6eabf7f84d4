using System;
using System.Windows;
using System.Windows.Interop;
using AOLUtils;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>How grave a message is: Normal (information), Blocking (the work cannot go on), Severe (the program must stop).</summary>
    public enum MessageLevelEnum
    {
        Normal,
        Blocking,
        Severe
    }

    /// <summary>The program's message box: a modal box over the owner window, titled with the product name.</summary>
    public static class AOLMessage
    {
        public static void Show(Window owner, string sMessage)
        {
            Show(owner, sMessage, MessageLevelEnum.Normal, false, 0);
        }

        /// <summary>bShowErrorCode is false here: there is no code to show.</summary>
        public static void Show(Window owner, string sMessage, bool bShowErrorCode)
        {
            Show(owner, sMessage, MessageLevelEnum.Normal, bShowErrorCode, 0);
        }

        public static void Show(Window owner, string sMessage, MessageLevelEnum iLevel)
        {
            Show(owner, sMessage, iLevel, false, 0);
        }

        public static void Show(Window owner, string sMessage, MessageLevelEnum iLevel, bool bShowErrorCode)
        {
            Show(owner, sMessage, iLevel, bShowErrorCode, 0);
        }

        /// <summary>Shows sMessage (followed by "Error code: iErrorCode" when bShowErrorCode) and waits for OK.</summary>
        public static void Show(Window owner, string sMessage, MessageLevelEnum iLevel, bool bShowErrorCode, int iErrorCode)
        {
            string sText = sMessage ?? "";
            if (bShowErrorCode)
                sText += "\r\n\r\nError code: " + iErrorCode.ToString();
            MessageBoxImage iImage = iLevel == MessageLevelEnum.Severe ? MessageBoxImage.Error
                : iLevel == MessageLevelEnum.Blocking ? MessageBoxImage.Stop : MessageBoxImage.Information;
            // a window that is not shown yet (or already closed) cannot own the box
            if (owner != null && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
                MessageBox.Show(owner, sText, AOLConstants.MSG_TITLE, MessageBoxButton.OK, iImage);
            else
                MessageBox.Show(sText, AOLConstants.MSG_TITLE, MessageBoxButton.OK, iImage);
        }
    }
}
