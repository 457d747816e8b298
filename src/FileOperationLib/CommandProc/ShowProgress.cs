using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DSS.FileOperationLib.Log;

namespace DSS.FileOperationLib.CommandProc
{
    /// <summary>
    /// Progress window of an asynchronous command, with a Cancel button. The window runs on its
    /// own UI thread, so the command's worker thread only posts updates to it. It can be closed and
    /// shown again.
    /// </summary>
    internal sealed class ShowProgress
    {
        private readonly AsyncCommand command;
        private readonly object sync = new object();
        private readonly object showSync = new object();
        private Form form;
        private ProgressBar bar;
        private Label label;
        private Thread uiThread;
        private ProgressBarStyle style = ProgressBarStyle.Blocks;
        private volatile bool canceled;

        internal ShowProgress(AsyncCommand command)
        {
            this.command = command;
        }

        /// <summary>Style of the progress bar (Marquee while the amount of work is not known).</summary>
        internal ProgressBarStyle Style
        {
            get { return this.style; }
            set
            {
                this.style = value;
                this.Post(() => this.bar.Style = value);
            }
        }

        /// <summary>True once the user pressed Cancel.</summary>
        internal bool Canceled
        {
            get { return this.canceled; }
        }

        /// <summary>Top-left corner that centres a window of the given size on the primary screen.</summary>
        internal static Point GetStartPosition(Size size)
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            return new Point(area.Left + (area.Width - size.Width) / 2, area.Top + (area.Height - size.Height) / 2);
        }

        /// <summary>Opens the window (when it is not open) and returns once it is on screen.</summary>
        internal void Show()
        {
            lock (this.showSync)
            {
                if (this.uiThread != null)
                {
                    return;
                }
                // Not disposed: the UI thread may still signal it after Show has returned.
                ManualResetEvent shown = new ManualResetEvent(false);
                this.uiThread = new Thread(() =>
                {
                    try
                    {
                        using (Form window = this.CreateForm())
                        {
                            window.Shown += (s, e) => shown.Set();
                            lock (this.sync)
                            {
                                this.form = window;
                            }
                            Application.Run(window);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.Error("ShowProgress", "Show", this.command.ToString(), ex);
                    }
                    finally
                    {
                        lock (this.sync)
                        {
                            this.form = null;
                        }
                        shown.Set();
                    }
                });
                this.uiThread.IsBackground = true;
                this.uiThread.SetApartmentState(ApartmentState.STA);
                this.uiThread.Start();
                shown.WaitOne();
            }
        }

        /// <summary>Shows the progress (0 to 100), the destination, the file and the bytes left (-1: unknown).</summary>
        internal void SetProgress(int progress, string toFolder, string fileName, long remainSize)
        {
            int value = Math.Max(0, Math.Min(100, progress));
            string text = string.IsNullOrEmpty(fileName) ? toFolder ?? string.Empty : string.Format("{0} -> {1}", fileName, toFolder);
            if (remainSize >= 0)
            {
                text += string.Format(" ({0:N0} KB)", (remainSize + 1023) / 1024);
            }
            this.Post(() =>
            {
                this.bar.Value = value;
                this.label.Text = text;
            });
        }

        /// <summary>Closes the window and waits until its UI thread has ended.</summary>
        internal void Close()
        {
            lock (this.showSync)
            {
                Thread thread = this.uiThread;
                this.uiThread = null;
                if (thread == null)
                {
                    return;
                }
                this.Post(() => { this.form.Enabled = true; this.form.Close(); });
                if (thread != Thread.CurrentThread)
                {
                    thread.Join();
                }
            }
        }

        private Form CreateForm()
        {
            Form window = new Form();
            window.Name = "ShowProgress";
            window.Text = this.command.ToString();
            window.FormBorderStyle = FormBorderStyle.FixedDialog;
            window.MaximizeBox = false;
            window.MinimizeBox = false;
            window.ControlBox = false;
            window.ShowInTaskbar = true;
            window.TopMost = true;
            window.ClientSize = new Size(360, 110);
            window.StartPosition = FormStartPosition.Manual;
            window.Location = GetStartPosition(window.Size);

            this.label = new Label();
            this.label.SetBounds(12, 10, 336, 20);
            this.bar = new ProgressBar();
            this.bar.SetBounds(12, 36, 336, 20);
            this.bar.Style = this.style;
            Button cancel = new Button();
            cancel.Name = "cancelButton";
            cancel.Text = "Cancel";
            cancel.SetBounds(273, 72, 75, 26);
            cancel.Click += (s, e) =>
            {
                this.canceled = true;
                cancel.Enabled = false;
            };
            window.Controls.AddRange(new Control[] { this.label, this.bar, cancel });
            window.CancelButton = cancel;
            return window;
        }

        /// <summary>Runs action on the window's UI thread, when the window is open.</summary>
        private void Post(Action action)
        {
            lock (this.sync)
            {
                if (this.form != null && this.form.IsHandleCreated)
                {
                    try
                    {
                        this.form.BeginInvoke(action);
                    }
                    catch (InvalidOperationException)
                    {
                        // The window is closing.
                    }
                }
            }
        }
    }
}
