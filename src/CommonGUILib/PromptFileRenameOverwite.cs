using System;
using System.Drawing;
using System.Windows.Forms;

namespace DSS.CommonGUILib
{
    /// <summary>Asks what to do when a file of the same name already exists: rename, overwrite or cancel.</summary>
    public sealed class PromptFileRenameOverwite : Form
    {
        /// <summary>The user's choice.</summary>
        public enum SelectAction
        {
            /// <summary>Neither: the file is skipped.</summary>
            Cancel,
            /// <summary>Save under a new name.</summary>
            Rename,
            /// <summary>Replace the existing file.</summary>
            Overwrite,
            /// <summary>Same as Rename.</summary>
            RENAME = Rename,
            /// <summary>Same as Overwrite.</summary>
            OVERWRITE = Overwrite,
        }

        /// <summary>The choice made; Cancel until a button is pressed.</summary>
        public SelectAction SelectedAction { get; private set; }

        /// <summary>Builds the prompt for a file name.</summary>
        public PromptFileRenameOverwite(string fileName)
        {
            this.Name = "PromptFileRenameOverwite";
            this.Text = "File Already Exists";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(420, 110);

            Label message = new Label();
            message.Name = "labelMessage";
            message.Text = string.Format("\"{0}\" already exists. Save under a new name, or overwrite it?", fileName);
            message.Location = new Point(12, 12);
            message.Size = new Size(396, 50);
            this.Controls.Add(message);

            this.AddButton("buttonRename", "Rename", 114, SelectAction.Rename);
            this.AddButton("buttonOverwrite", "Overwrite", 214, SelectAction.Overwrite);
            Button cancel = this.AddButton("buttonCancel", "Cancel", 314, SelectAction.Cancel);
            this.CancelButton = cancel;
        }

        private Button AddButton(string name, string text, int left, SelectAction action)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.Location = new Point(left, 72);
            button.Size = new Size(94, 26);
            button.Click += delegate(object sender, EventArgs e)
            {
                this.SelectedAction = action;
                this.DialogResult = action == SelectAction.Cancel ? DialogResult.Cancel : DialogResult.OK;
            };
            this.Controls.Add(button);
            return button;
        }
    }
}
