using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DSS.CommonGUILib
{
    /// <summary>Tells that the download from a recorder has finished and it may be disconnected.</summary>
    public sealed class ShowDownloadFinished : Form
    {
        private readonly Label message;
        private string deviceDrive;

        /// <summary>Builds the notice.</summary>
        public ShowDownloadFinished()
        {
            this.Name = "ShowDownloadFinished";
            this.Text = "Download Finished";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(360, 100);

            this.message = new Label();
            this.message.Name = "labelMessage";
            this.message.Location = new Point(12, 12);
            this.message.Size = new Size(336, 40);
            this.Controls.Add(this.message);

            Button ok = new Button();
            ok.Name = "buttonOK";
            ok.Text = "OK";
            ok.Location = new Point(258, 62);
            ok.Size = new Size(90, 26);
            ok.Click += delegate(object sender, EventArgs e) { this.Close(); };
            this.Controls.Add(ok);
            this.AcceptButton = ok;
        }

        /// <summary>Drive of the recorder the files came from.</summary>
        public string DeviceDrive
        {
            get { return this.deviceDrive; }
            set
            {
                this.deviceDrive = value;
                this.message.Text = string.Format("The download from the recorder at {0} has finished. You may disconnect the recorder.", value);
            }
        }

        /// <summary>
        /// Shows the notice without waiting for it: it runs on a thread of its own, so a caller on
        /// a worker thread without a message loop is not held up.
        /// </summary>
        public new void Show()
        {
            Thread thread = new Thread(delegate() { Application.Run(this); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }
    }
}
