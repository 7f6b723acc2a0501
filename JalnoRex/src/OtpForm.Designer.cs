using System;

namespace JalnoRex
{
    partial class OtpForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    public System.Windows.Forms.Label TelNumTx;
    public System.Windows.Forms.TextBox OtpCodeTx;
    private System.Windows.Forms.Button OkBtn;
    private System.Windows.Forms.Button CancelBtn;
    public System.Windows.Forms.Label partnerNameTx;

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
      this.label2 = new System.Windows.Forms.Label();
      this.TelNumTx = new System.Windows.Forms.Label();
      this.OtpCodeTx = new System.Windows.Forms.TextBox();
      this.CancelBtn = new System.Windows.Forms.Button();
      this.OkBtn = new System.Windows.Forms.Button();
      this.partnerNameTx = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(131, 65);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(350, 29);
      this.label1.TabIndex = 46;
      this.label1.Text = "لطفاً کد پیامک شده را وارد نمایید:";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(174, 41);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(269, 29);
      this.label2.TabIndex = 47;
      this.label2.Text = "شماره تلفن شریک کاری:";
      // 
      // TelNumTx
      // 
      this.TelNumTx.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
      this.TelNumTx.ForeColor = System.Drawing.Color.Brown;
      this.TelNumTx.Location = new System.Drawing.Point(31, 41);
      this.TelNumTx.Name = "TelNumTx";
      this.TelNumTx.Size = new System.Drawing.Size(137, 14);
      this.TelNumTx.TabIndex = 48;
      this.TelNumTx.Text = "09xxxxxxxx";
      // 
      // OtpCodeTx
      // 
      this.OtpCodeTx.Location = new System.Drawing.Point(25, 93);
      this.OtpCodeTx.Name = "OtpCodeTx";
      this.OtpCodeTx.Size = new System.Drawing.Size(279, 36);
      this.OtpCodeTx.TabIndex = 49;
      // 
      // CancelBtn
      // 
      this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.CancelBtn.Location = new System.Drawing.Point(148, 133);
      this.CancelBtn.Name = "CancelBtn";
      this.CancelBtn.Size = new System.Drawing.Size(75, 23);
      this.CancelBtn.TabIndex = 52;
      this.CancelBtn.Text = "انصراف";
      this.CancelBtn.UseVisualStyleBackColor = true;
      this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
      // 
      // OkBtn
      // 
      this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.OkBtn.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.OkBtn.Location = new System.Drawing.Point(229, 133);
      this.OkBtn.Name = "OkBtn";
      this.OkBtn.Size = new System.Drawing.Size(75, 23);
      this.OkBtn.TabIndex = 51;
      this.OkBtn.Text = "تایید";
      this.OkBtn.UseVisualStyleBackColor = true;
      this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
      // 
      // partnerNameTx
      // 
      this.partnerNameTx.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
      this.partnerNameTx.ForeColor = System.Drawing.Color.Brown;
      this.partnerNameTx.Location = new System.Drawing.Point(25, 9);
      this.partnerNameTx.Name = "partnerNameTx";
      this.partnerNameTx.Size = new System.Drawing.Size(279, 19);
      this.partnerNameTx.TabIndex = 53;
      this.partnerNameTx.Text = "شریک کاری";
      // 
      // OtpForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 29F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(625, 354);
      this.Controls.Add(this.partnerNameTx);
      this.Controls.Add(this.CancelBtn);
      this.Controls.Add(this.OkBtn);
      this.Controls.Add(this.OtpCodeTx);
      this.Controls.Add(this.TelNumTx);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
      this.Name = "OtpForm";
      this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.Text = "ورود دو مرحله ای";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
