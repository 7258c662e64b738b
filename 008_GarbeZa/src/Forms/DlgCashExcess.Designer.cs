namespace GarbeZa.Forms
{
	partial class DlgCashExcess
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Label lblcCashChangeToCustomer;
		private System.Windows.Forms.Label lblChangeCaption;
		private System.Windows.Forms.Label lblCashCaption;
		private System.Windows.Forms.Label lblcCashReceivedFromCustomer;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Timer timer1;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btOK = new System.Windows.Forms.Button();
			this.lblcCashChangeToCustomer = new System.Windows.Forms.Label();
			this.lblChangeCaption = new System.Windows.Forms.Label();
			this.lblCashCaption = new System.Windows.Forms.Label();
			this.lblcCashReceivedFromCustomer = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(3, 4);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(77, 23);
			this.btOK.TabIndex = 0;
			this.btOK.Text = "Close";
			this.btOK.UseVisualStyleBackColor = true;
			this.btOK.Visible = false;
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// lblcCashChangeToCustomer
			// 
			this.lblcCashChangeToCustomer.Font = new System.Drawing.Font("David", 50F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.lblcCashChangeToCustomer.Location = new System.Drawing.Point(41, 117);
			this.lblcCashChangeToCustomer.Name = "lblcCashChangeToCustomer";
			this.lblcCashChangeToCustomer.Size = new System.Drawing.Size(215, 76);
			this.lblcCashChangeToCustomer.TabIndex = 1;
			this.lblcCashChangeToCustomer.Text = "0.00";
			this.lblcCashChangeToCustomer.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblChangeCaption
			// 
			this.lblChangeCaption.Font = new System.Drawing.Font("David", 40F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.lblChangeCaption.Location = new System.Drawing.Point(265, 117);
			this.lblChangeCaption.Name = "lblChangeCaption";
			this.lblChangeCaption.Size = new System.Drawing.Size(215, 76);
			this.lblChangeCaption.TabIndex = 2;
			this.lblChangeCaption.Text = "עודף:";
			this.lblChangeCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblCashCaption
			// 
			this.lblCashCaption.Font = new System.Drawing.Font("David", 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.lblCashCaption.Location = new System.Drawing.Point(265, 30);
			this.lblCashCaption.Name = "lblCashCaption";
			this.lblCashCaption.Size = new System.Drawing.Size(215, 76);
			this.lblCashCaption.TabIndex = 4;
			this.lblCashCaption.Text = "מזומן:";
			this.lblCashCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblcCashReceivedFromCustomer
			// 
			this.lblcCashReceivedFromCustomer.Font = new System.Drawing.Font("David", 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.lblcCashReceivedFromCustomer.Location = new System.Drawing.Point(41, 30);
			this.lblcCashReceivedFromCustomer.Name = "lblcCashReceivedFromCustomer";
			this.lblcCashReceivedFromCustomer.Size = new System.Drawing.Size(215, 76);
			this.lblcCashReceivedFromCustomer.TabIndex = 3;
			this.lblcCashReceivedFromCustomer.Text = "0.00";
			this.lblcCashReceivedFromCustomer.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(12, 252);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(488, 11);
			this.progressBar1.Step = 12;
			this.progressBar1.TabIndex = 5;
			// 
			// timer1
			// 
			this.timer1.Interval = 500;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// DlgCashExcess
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(512, 269);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.lblCashCaption);
			this.Controls.Add(this.lblcCashReceivedFromCustomer);
			this.Controls.Add(this.lblChangeCaption);
			this.Controls.Add(this.lblcCashChangeToCustomer);
			this.Controls.Add(this.btOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "DlgCashExcess";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DlgCashExcess";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.DlgCashExcess_Load);
			this.ResumeLayout(false);
		}
	}
}
