using System;

namespace RendaRen
{
    partial class NirooCaptchaFrm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label label1;
    public System.Windows.Forms.PictureBox pictureBox1;
    public System.Windows.Forms.TextBox VerifyCaptchaTx;
    private System.Windows.Forms.Button OkBtn;
    private System.Windows.Forms.Button RetryBtn;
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
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.VerifyCaptchaTx = new System.Windows.Forms.TextBox();
      this.CancelBtn = new System.Windows.Forms.Button();
      this.RetryBtn = new System.Windows.Forms.Button();
      this.OkBtn = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(80, 10);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(220, 14);
      this.label1.TabIndex = 0;
      this.label1.Text = "لطفاً کد داخل تصویر را وارد نمایید:";
      // 
      // pictureBox1
      // 
      this.pictureBox1.Location = new System.Drawing.Point(25, 35);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(279, 60);
      this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.pictureBox1.TabIndex = 1;
      this.pictureBox1.TabStop = false;
      // 
      // VerifyCaptchaTx
      // 
      this.VerifyCaptchaTx.Location = new System.Drawing.Point(25, 105);
      this.VerifyCaptchaTx.Name = "VerifyCaptchaTx";
      this.VerifyCaptchaTx.Size = new System.Drawing.Size(279, 21);
      this.VerifyCaptchaTx.TabIndex = 2;
      // 
      // CancelBtn
      // 
      this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.CancelBtn.Location = new System.Drawing.Point(25, 140);
      this.CancelBtn.Name = "CancelBtn";
      this.CancelBtn.Size = new System.Drawing.Size(75, 23);
      this.CancelBtn.TabIndex = 5;
      this.CancelBtn.Text = "انصراف";
      this.CancelBtn.UseVisualStyleBackColor = true;
      // 
      // RetryBtn
      // 
      this.RetryBtn.DialogResult = System.Windows.Forms.DialogResult.Retry;
      this.RetryBtn.Location = new System.Drawing.Point(127, 140);
      this.RetryBtn.Name = "RetryBtn";
      this.RetryBtn.Size = new System.Drawing.Size(75, 23);
      this.RetryBtn.TabIndex = 4;
      this.RetryBtn.Text = "تصویر جدید";
      this.RetryBtn.UseVisualStyleBackColor = true;
      // 
      // OkBtn
      // 
      this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.OkBtn.Location = new System.Drawing.Point(229, 140);
      this.OkBtn.Name = "OkBtn";
      this.OkBtn.Size = new System.Drawing.Size(75, 23);
      this.OkBtn.TabIndex = 3;
      this.OkBtn.Text = "تایید";
      this.OkBtn.UseVisualStyleBackColor = true;
      // 
      // NirooCaptchaFrm
      // 
      this.AcceptButton = this.OkBtn;
      this.CancelButton = this.CancelBtn;
      this.ClientSize = new System.Drawing.Size(330, 180);
      this.Controls.Add(this.CancelBtn);
      this.Controls.Add(this.RetryBtn);
      this.Controls.Add(this.OkBtn);
      this.Controls.Add(this.VerifyCaptchaTx);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.label1);
      this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
      this.Name = "NirooCaptchaFrm";
      this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.Text = "کد امنیتی";
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
