// Part of the stand-in for the graphics library: its error dialogs (a message box; the error is logged too).
using System.Windows.Forms;
using Gorgon.Diagnostics;

namespace Gorgon.UI;

public static class GorgonDialogs
{
    public static void ErrorBox(IWin32Window? parent, Exception ex)
    {
        GorgonApplication.Log.LogException(ex);
        MessageBox.Show(parent, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static void ErrorBox(IWin32Window? parent, string message, string caption)
    {
        GorgonApplication.Log.Print($"ERROR: {message}", LoggingLevel.Simple);
        MessageBox.Show(parent, message, string.IsNullOrEmpty(caption) ? "Error" : caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
