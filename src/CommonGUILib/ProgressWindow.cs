using System.Windows.Forms;

namespace DSS.CommonGUILib
{
    /// <summary>Shows dialogs asked for while a progress window is up.</summary>
    public static class ProgressWindow
    {
        /// <summary>Shows the form modally above every other window, centred on the screen.</summary>
        public static void ShowForm(Form form)
        {
            form.TopMost = true;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ShowDialog();
        }
    }
}
