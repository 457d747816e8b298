using System.Drawing;
using System.Windows.Forms;

namespace DSS.CommonGUILib
{
    /// <summary>Message box shown above every other window.</summary>
    public static class MessageBoxOfTopMost
    {
        /// <summary>Shows the message box, owned by an invisible topmost window, and returns the answer.</summary>
        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (Form owner = new Form())
            {
                owner.TopMost = true;
                owner.ShowInTaskbar = false;
                owner.FormBorderStyle = FormBorderStyle.None;
                owner.StartPosition = FormStartPosition.Manual;
                owner.Location = new Point(-32000, -32000);
                owner.Size = new Size(1, 1);
                owner.Show();
                return MessageBox.Show(owner, text, caption, buttons, icon);
            }
        }
    }
}
