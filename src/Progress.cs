using System;
using System.Windows.Forms;

namespace Terragen2Sandbox
{
    public partial class Progress : Form
    {
        /// <summary>
        /// Set by the Cancel button. The worker reads it after every sample and ends the task;
        /// Main's RunWorkerCompleted then closes the dialog.
        /// </summary>
        public bool Cancel;

        /// <summary>
        /// The handle is created here, so the worker can Invoke on progressBar1 before ShowDialog
        /// has shown the window.
        /// </summary>
        public Progress()
        {
            InitializeComponent();
            CreateHandle();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Cancel = true;
        }
    }
}
