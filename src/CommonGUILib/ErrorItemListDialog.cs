/*
 * Builds a fixed-size dialog, centred on the screen, that names the failed operation in its title
 * and shows one list row per string array in rows: the first string under File and the second
 * under Reason. OK is its only button.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DSS.CommonGUILib
{
    /// <summary>Lists the items an operation could not process, each with the reason.</summary>
    public sealed class ErrorItemListDialog : Form
    {
        /// <summary>Builds the list; each row is { file name, reason }.</summary>
        public ErrorItemListDialog(string operation, IEnumerable<string[]> rows)
        {
            this.Name = "ErrorItemListDialog";
            // The operation text becomes the window title, so the caller's wording is shown to the
            // user as is.
            this.Text = operation;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(520, 260);

            Label message = new Label();
            message.Name = "labelMessage";
            message.Text = "These items could not be processed:";
            message.Location = new Point(12, 12);
            message.Size = new Size(496, 20);
            this.Controls.Add(message);

            ListView list = new ListView();
            list.Name = "listViewItems";
            list.View = View.Details;
            list.FullRowSelect = true;
            list.Location = new Point(12, 36);
            list.Size = new Size(496, 176);
            list.Columns.Add("File", 160);
            list.Columns.Add("Reason", 320);
            // Rows keep the enumeration order, and rows is enumerated only once here; each array
            // goes whole into ListViewItem, so its first string is the row text and the others are
            // subitems, of which only the first fits a column.
            foreach (string[] row in rows)
            {
                list.Items.Add(new ListViewItem(row));
            }
            this.Controls.Add(list);

            Button ok = new Button();
            ok.Name = "buttonOK";
            ok.Text = "OK";
            ok.Location = new Point(418, 222);
            ok.Size = new Size(90, 26);
            // Pressing OK sets DialogResult.OK, which closes the modal dialog; AcceptButton lets
            // Enter do the same.
            ok.DialogResult = DialogResult.OK;
            this.Controls.Add(ok);
            this.AcceptButton = ok;
        }
    }
}
