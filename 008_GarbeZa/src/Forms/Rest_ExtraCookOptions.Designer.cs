namespace GarbeZa.Forms
{
    partial class Rest_ExtraCookOptions
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblKey;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox txt_0;
        private System.Windows.Forms.Label lblBorder_0;
        private System.Windows.Forms.CheckBox chkMultiSelection;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Rest_ExtraCookOptions));
            this.lblKey = new System.Windows.Forms.Label();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txt_0 = new System.Windows.Forms.TextBox();
            this.lblBorder_0 = new System.Windows.Forms.Label();
            this.chkMultiSelection = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblKey
            // 
            this.lblKey.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblKey.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblKey.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblKey.Location = new System.Drawing.Point(24, 20);
            this.lblKey.Name = "lblKey";
            this.lblKey.Size = new System.Drawing.Size(184, 40);
            this.lblKey.TabIndex = 4;
            this.lblKey.Text = "Option";
            this.lblKey.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btOk
            // 
            this.btOk.BackColor = System.Drawing.Color.Gray;
            this.btOk.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btOk.ForeColor = System.Drawing.Color.White;
            this.btOk.Location = new System.Drawing.Point(120, 384);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(80, 28);
            this.btOk.TabIndex = 15;
            this.btOk.Text = "עדכן";
            this.btOk.UseVisualStyleBackColor = false;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            this.btCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(116)))), ((int)(((byte)(185)))));
            this.btCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btCancel.ForeColor = System.Drawing.Color.White;
            this.btCancel.Location = new System.Drawing.Point(34, 384);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(80, 28);
            this.btCancel.TabIndex = 14;
            this.btCancel.Text = "סגור";
            this.btCancel.UseVisualStyleBackColor = false;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.txt_0);
            this.panel1.Controls.Add(this.lblBorder_0);
            this.panel1.Location = new System.Drawing.Point(24, 63);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(212, 290);
            this.panel1.TabIndex = 16;
            // 
            // txt_0
            // 
            this.txt_0.Location = new System.Drawing.Point(7, 13);
            this.txt_0.Name = "txt_0";
            this.txt_0.Size = new System.Drawing.Size(169, 20);
            this.txt_0.TabIndex = 6;
            this.txt_0.Leave += new System.EventHandler(this.txt_0_Leave);
            // 
            // lblBorder_0
            // 
            this.lblBorder_0.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblBorder_0.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblBorder_0.Location = new System.Drawing.Point(0, 7);
            this.lblBorder_0.Name = "lblBorder_0";
            this.lblBorder_0.Size = new System.Drawing.Size(184, 32);
            this.lblBorder_0.TabIndex = 7;
            // 
            // chkMultiSelection
            // 
            this.chkMultiSelection.AutoSize = true;
            this.chkMultiSelection.Location = new System.Drawing.Point(24, 359);
            this.chkMultiSelection.Name = "chkMultiSelection";
            this.chkMultiSelection.Size = new System.Drawing.Size(95, 17);
            this.chkMultiSelection.TabIndex = 17;
            this.chkMultiSelection.Text = "Multi Selection";
            this.chkMultiSelection.UseVisualStyleBackColor = true;
            // 
            // Rest_ExtraCookOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(239, 424);
            this.Controls.Add(this.chkMultiSelection);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.lblKey);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Rest_ExtraCookOptions";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "Rest_ExtraCookOptions";
            this.Load += new System.EventHandler(this.Rest_ExtraCookOptions_Load);
            this.Shown += new System.EventHandler(this.Rest_ExtraCookOptions_Shown);
            this.ResizeEnd += new System.EventHandler(this.Rest_ExtraCookOptions_ResizeEnd);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
