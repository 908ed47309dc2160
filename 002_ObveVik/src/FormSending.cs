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

            // No animation: the window lives on the sending thread, and Mono's GDI+ is not safe
            // to draw from two threads at once.
            this.Controls.Add( label );
            this.ClientSize = new Size( 300, 44 );
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Sending";
        }
    }
}
