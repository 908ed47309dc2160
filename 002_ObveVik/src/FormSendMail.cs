using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObveVik
{
    /// <summary>
    /// The mail dialog of the support menu. Init fills it; after OK the caller reads the four
    /// public fields and posts them.
    /// </summary>
    public class FormSendMail : Form
    {
        public string m_stFrom      = string.Empty;
        public string m_stTo        = string.Empty;
        public string m_stSubject   = string.Empty;
        public string m_stMessage   = string.Empty;

        private TextBox tbFrom;
        private TextBox tbTo;
        private TextBox tbSubject;
        private TextBox tbMessage;
        private Button  btnSend;
        private Button  btnCancel;

        public FormSendMail()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.tbFrom     = new TextBox();
            this.tbTo       = new TextBox();
            this.tbSubject  = new TextBox();
            this.tbMessage  = new TextBox();
            this.btnSend    = new Button();
            this.btnCancel  = new Button();

            string[] labels = { "From:", "To:", "Subject:", "Message:" };
            for ( int i = 0; i < labels.Length; i++ )
            {
                Label label = new Label();
                label.Text = labels[i];
                label.Location = new Point( 8, 11 + i * 26 );
                label.Size = new Size( 60, 16 );
                this.Controls.Add( label );
            }

            this.tbFrom.Location     = new Point( 72, 8 );
            this.tbFrom.Size         = new Size( 400, 20 );
            this.tbFrom.Name         = "tbFrom";
            this.tbTo.Location       = new Point( 72, 34 );
            this.tbTo.Size           = new Size( 400, 20 );
            this.tbTo.ReadOnly       = true;
            this.tbTo.Name           = "tbTo";
            this.tbSubject.Location  = new Point( 72, 60 );
            this.tbSubject.Size      = new Size( 400, 20 );
            this.tbSubject.Name      = "tbSubject";
            this.tbMessage.Location  = new Point( 72, 86 );
            this.tbMessage.Size      = new Size( 400, 240 );
            this.tbMessage.Multiline = true;
            this.tbMessage.ScrollBars = ScrollBars.Vertical;
            this.tbMessage.Name      = "tbMessage";
            this.tbMessage.Anchor    = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            this.btnSend.Text        = "&Send";
            this.btnSend.Location    = new Point( 316, 334 );
            this.btnSend.DialogResult = DialogResult.OK;
            this.btnSend.Anchor      = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSend.Click      += new EventHandler( btnSend_Click );
            this.btnCancel.Text      = "Cancel";
            this.btnCancel.Location  = new Point( 397, 334 );
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Anchor    = AnchorStyles.Bottom | AnchorStyles.Right;

            this.ClientSize      = new Size( 480, 366 );
            this.Controls.AddRange( new Control[] { tbFrom, tbTo, tbSubject, tbMessage, btnSend, btnCancel } );
            this.AcceptButton    = null;
            this.CancelButton    = btnCancel;
            this.MinimumSize     = new Size( 320, 240 );
            this.StartPosition   = FormStartPosition.CenterScreen;
            this.Text            = "Send Message";
        }

        public void Init( string stTo, string stSubject, string stMessage )
        {
            tbTo.Text       = stTo;
            tbSubject.Text  = stSubject;
            tbMessage.Text  = stMessage;
        }

        private void btnSend_Click( object sender, EventArgs e )
        {
            m_stFrom    = tbFrom.Text;
            m_stTo      = tbTo.Text;
            m_stSubject = tbSubject.Text;
            m_stMessage = tbMessage.Text;
        }
    }
}
