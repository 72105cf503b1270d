/*
 * Shows an error message box with an OK button and an error icon.
 */
using System.Windows.Forms;

namespace g
{
    static class xmsgbox
    {
        public static void error(string text)
        {
            MessageBox.Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
