using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace nativegen
{
    public class FormMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FormMain()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(216, 29);
            this.Name = "FormMain";
            this.Text = "FormMain";
        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            // No FormMain is created, so no window appears.
            StartNGen();
        }

        //Passes on the rest of the command line arguments to ngen.exe.
        public static void StartNGen() 
        {
            int i;
            //Check if the first char is a ", and then find the next " at location 1, otherwise find the first " " at location 1 to verify if there is more text in the command.
            if (Environment.CommandLine[0]=='"')
                i=Environment.CommandLine.IndexOf('"',1);
            else
                i=Environment.CommandLine.IndexOf(' ',1);
            string NGenArgs;
            // IndexOf returns -1 when no quote or space follows the first character, and a closing
            // quote may end the line; in both cases the whole command line is forwarded.
            if(i>0 && i<Environment.CommandLine.Length-1)  //If there are more arguments, extract them
            {
                // Step past the closing quote or separating space. For "C:\x\nativegen.exe" /show,
                // i lands just after the quote and Trim leaves /show.
                i++;
                NGenArgs=Environment.CommandLine.Substring(i,Environment.CommandLine.Length-i).Trim();
            }
            else    //Set the input exactly equal to the hosting application
                NGenArgs=Environment.CommandLine;
            // ngen.exe is taken from the directory of the runtime this process runs on.
            string ngenPath=Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(),@"ngen.exe");
            Process.Start(ngenPath,NGenArgs);
        }
    }
}
