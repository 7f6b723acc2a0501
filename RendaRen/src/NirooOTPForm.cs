/*
 * Builds the right-to-left code-entry dialog, closing with OK or Cancel; callers read the public
 * OtpCodeTx afterwards.
 */
using System;
using System.Windows.Forms;

namespace RendaRen
{
    public partial class NirooOTPForm : Form
    {
        public NirooOTPForm()
        {
            InitializeComponent();
        }
   }
}
