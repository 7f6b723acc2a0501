/*
 * Code-behind for the code-entry dialog. When the dialog is shown modally, the designer's
 * DialogResult settings close it even though these click handlers are empty.
 */
using System;
using System.Windows.Forms;

namespace JalnoRex
{
    public partial class OtpForm : Form
    {
        public OtpForm()
        {
            InitializeComponent();
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {

        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {

        }
   }
}
