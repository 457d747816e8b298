using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DSS.CommonGUILib
{
    /// <summary>Lists the items found for auto download, each with a check box, to choose which to download.</summary>
    public sealed class DownloadSelectionDialog : Form
    {
        private readonly ListView listView;

        /// <summary>Builds the empty dialog.</summary>
        public DownloadSelectionDialog()
        {
            this.Name = "DownloadSelectionDialog";
            this.Text = "Select Files to Download";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(480, 300);

            this.listView = new ListView();
            this.listView.Name = "listViewItems";
            this.listView.View = View.Details;
            this.listView.CheckBoxes = true;
            this.listView.FullRowSelect = true;
            this.listView.Location = new Point(12, 12);
            this.listView.Size = new Size(456, 238);
            this.listView.Columns.Add("Folder", 100);
            this.listView.Columns.Add("File Name", 240);
            this.listView.Columns.Add("Recording Time", 100);
            this.Controls.Add(this.listView);

            Button ok = new Button();
            ok.Name = "buttonOK";
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(282, 262);
            ok.Size = new Size(90, 26);
            this.Controls.Add(ok);
            this.AcceptButton = ok;

            Button cancel = new Button();
            cancel.Name = "buttonCancel";
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(378, 262);
            cancel.Size = new Size(90, 26);
            this.Controls.Add(cancel);
            this.CancelButton = cancel;
        }

        /// <summary>The items to offer; setting it fills the list, one checked or unchecked row per item, in order.</summary>
        public List<ItemSelect> Items
        {
            set
            {
                this.listView.Items.Clear();
                foreach (ItemSelect item in value)
                {
                    ListViewItem row = new ListViewItem(item.FolderType.ToString());
                    row.SubItems.Add(item.FileName);
                    row.SubItems.Add(TimeSpan.FromMilliseconds(item.RecordingTime).ToString(@"h\:mm\:ss"));
                    row.Checked = item.Select;
                    row.Tag = item;
                    this.listView.Items.Add(row);
                }
            }
        }

        /// <summary>The rows of the list, in the order of Items; Checked tells whether to download.</summary>
        public ListView.ListViewItemCollection ListViewItems
        {
            get { return this.listView.Items; }
        }
    }
}
