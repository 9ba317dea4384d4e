using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace RALVAVAN.FlashMessage
{
    /// <summary>
    /// The shared notice window. Its handle is created on a background thread of its own that
    /// pumps messages, so BeginInvoke works from any thread, a console program's included.
    /// </summary>
    public class FlashMessage : Form
    {
        private Label label_message;
        private System.Windows.Forms.Timer timer_hide;

        public FlashMessage()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.Manual;
            this.Size = new Size(320, 90);
            this.BackColor = SystemColors.Info;

            label_message = new Label();
            label_message.Dock = DockStyle.Fill;
            label_message.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(label_message);

            timer_hide = new System.Windows.Forms.Timer();
            timer_hide.Tick += new EventHandler(timer_hide_Tick);

            // The handle must exist on a pumping thread before the first BeginInvoke.
            ManualResetEvent created = new ManualResetEvent(false);
            Thread t = new Thread(delegate()
            {
                CreateHandle();
                created.Set();
                Application.Run();
            });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            created.WaitOne();
        }

        /// <summary>
        /// Shows the message for time ms at the given opacity (0 to 1), then hides it. Runs on the
        /// thread that owns the handle.
        /// </summary>
        public void Show(string message, int time, double opacity)
        {
            timer_hide.Stop();
            label_message.Text = message;
            this.Opacity = opacity;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            this.Location = new Point(area.Right - this.Width, area.Bottom - this.Height);
            this.Show();
            timer_hide.Interval = time;
            timer_hide.Start();
        }

        private void timer_hide_Tick(object sender, EventArgs e)
        {
            timer_hide.Stop();
            this.Hide();
        }
    }
}
