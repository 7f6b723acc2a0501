using System;
using System.Windows.Forms;

namespace RendaRen
{
    /// <summary>
    /// OK sends the answer, Retry asks for a new picture and Cancel gives up; each button closes
    /// the dialog through its DialogResult setting.
    /// </summary>
    public partial class NirooCaptchaFrm : Form
    {
        public NirooCaptchaFrm()
        {
            InitializeComponent();
        }
   }
}
