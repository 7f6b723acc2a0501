using System;

namespace RendaRen
{
    partial class NirooOTPForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label label1;
    public System.Windows.Forms.TextBox OtpCodeTx;
    private System.Windows.Forms.Button OkBtn;
    private System.Windows.Forms.Button CancelBtn;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.OtpCodeTx = new System.Windows.Forms.TextBox();
      this.CancelBtn = new System.Windows.Forms.Button();
      this.OkBtn = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(80, 20);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(200, 14);
      this.label1.TabIndex = 0;
      this.label1.Text = "لطفاً کد پیامک شده را وارد نمایید:";
      // 
      // OtpCodeTx
      // 
      this.OtpCodeTx.Location = new System.Drawing.Point(25, 50);
      this.OtpCodeTx.Name = "OtpCodeTx";
      this.OtpCodeTx.Size = new System.Drawing.Size(279, 21);
      this.OtpCodeTx.TabIndex = 1;
      // 
      // CancelBtn
      // 
      this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.CancelBtn.Location = new System.Drawing.Point(148, 90);
      this.CancelBtn.Name = "CancelBtn";
      this.CancelBtn.Size = new System.Drawing.Size(75, 23);
      this.CancelBtn.TabIndex = 3;
      this.CancelBtn.Text = "انصراف";
      this.CancelBtn.UseVisualStyleBackColor = true;
      // 
      // OkBtn
      // 
      this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.OkBtn.Location = new System.Drawing.Point(229, 90);
      this.OkBtn.Name = "OkBtn";
      this.OkBtn.Size = new System.Drawing.Size(75, 23);
      this.OkBtn.TabIndex = 2;
      this.OkBtn.Text = "تایید";
      this.OkBtn.UseVisualStyleBackColor = true;
      // 
      // NirooOTPForm
      // 
      this.AcceptButton = this.OkBtn;
      this.CancelButton = this.CancelBtn;
      this.ClientSize = new System.Drawing.Size(330, 130);
      this.Controls.Add(this.CancelBtn);
      this.Controls.Add(this.OkBtn);
      this.Controls.Add(this.OtpCodeTx);
      this.Controls.Add(this.label1);
      this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
      this.Name = "NirooOTPForm";
      this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.Text = "ورود با کد پیامکی";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
