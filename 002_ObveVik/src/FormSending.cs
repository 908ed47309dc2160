using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObveVik
{
    /// <summary>
    /// Progress window shown while a message is posted; closing it cancels the send
    /// (OnlineSupport.SendControl_Thread watches Visible).
    /// </summary>
    public class FormSending : Form
    {
        public FormSending()
        {
            Label label = new Label();
            label.Text = "Sending message, please wait...";
            label.Location = new Point( 12, 12 );
            label.Size = new Size( 276, 20 );

            ProgressBar progress = new ProgressBar();
            progress.Style = ProgressBarStyle.Marquee;
            progress.Location = new Point( 12, 38 );
            progress.Size = new Size( 276, 18 );

            this.Controls.Add( label );
            this.Controls.Add( progress );
            this.ClientSize = new Size( 300, 70 );
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Sending";
        }
    }
}
