namespace GarbeZa.Forms
{
    partial class DlgMeter
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgMeter));
            this.lbl_0 = new System.Windows.Forms.Label();
            this.txtPrevMeter = new System.Windows.Forms.TextBox();
            this.lblBorder_0_1 = new System.Windows.Forms.Label();
            this.lbl_1 = new System.Windows.Forms.Label();
            this.txtNewMeter = new System.Windows.Forms.TextBox();
            this.lblBorder_0_0 = new System.Windows.Forms.Label();
            this.lblRemark = new System.Windows.Forms.Label();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.lbl_2 = new System.Windows.Forms.Label();
            this.lblDiff = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbl_0
            // 
            this.lbl_0.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl_0.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_0.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lbl_0.Location = new System.Drawing.Point(195, 10);
            this.lbl_0.Name = "lbl_0";
            this.lbl_0.Size = new System.Drawing.Size(184, 32);
            this.lbl_0.TabIndex = 10;
            this.lbl_0.Text = "PrevMeter";
            this.lbl_0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtPrevMeter
            // 
            this.txtPrevMeter.Location = new System.Drawing.Point(16, 16);
            this.txtPrevMeter.Name = "txtPrevMeter";
            this.txtPrevMeter.Size = new System.Drawing.Size(169, 20);
            this.txtPrevMeter.TabIndex = 0;
            this.txtPrevMeter.TextChanged += new System.EventHandler(this.txtPrevMeter_TextChanged);
            this.txtPrevMeter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtPrevMeter_KeyDown);
            this.txtPrevMeter.Leave += new System.EventHandler(this.txtPrevMeter_Leave);
            // 
            // lblBorder_0_1
            // 
            this.lblBorder_0_1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblBorder_0_1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblBorder_0_1.Location = new System.Drawing.Point(9, 10);
            this.lblBorder_0_1.Name = "lblBorder_0_1";
            this.lblBorder_0_1.Size = new System.Drawing.Size(184, 32);
            this.lblBorder_0_1.TabIndex = 11;
            // 
            // lbl_1
            // 
            this.lbl_1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl_1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lbl_1.Location = new System.Drawing.Point(195, 44);
            this.lbl_1.Name = "lbl_1";
            this.lbl_1.Size = new System.Drawing.Size(184, 32);
            this.lbl_1.TabIndex = 7;
            this.lbl_1.Text = "NewMeter";
            this.lbl_1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtNewMeter
            // 
            this.txtNewMeter.Location = new System.Drawing.Point(16, 51);
            this.txtNewMeter.Name = "txtNewMeter";
            this.txtNewMeter.Size = new System.Drawing.Size(169, 20);
            this.txtNewMeter.TabIndex = 1;
            this.txtNewMeter.TextChanged += new System.EventHandler(this.txtNewMeter_TextChanged);
            this.txtNewMeter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtNewMeter_KeyDown);
            this.txtNewMeter.Leave += new System.EventHandler(this.txtNewMeter_Leave);
            // 
            // lblBorder_0_0
            // 
            this.lblBorder_0_0.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblBorder_0_0.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblBorder_0_0.Location = new System.Drawing.Point(9, 44);
            this.lblBorder_0_0.Name = "lblBorder_0_0";
            this.lblBorder_0_0.Size = new System.Drawing.Size(184, 32);
            this.lblBorder_0_0.TabIndex = 8;
            // 
            // lblRemark
            // 
            this.lblRemark.AutoSize = true;
            this.lblRemark.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblRemark.ForeColor = System.Drawing.Color.Goldenrod;
            this.lblRemark.Location = new System.Drawing.Point(152, 119);
            this.lblRemark.Name = "lblRemark";
            this.lblRemark.Size = new System.Drawing.Size(41, 13);
            this.lblRemark.TabIndex = 22;
            this.lblRemark.Text = "label1";
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btCancel.ForeColor = System.Drawing.Color.White;
            this.btCancel.Image = global::GarbeZa.Properties.Resources.btLongGray;
            this.btCancel.Location = new System.Drawing.Point(195, 136);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(80, 28);
            this.btCancel.TabIndex = 20;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // btOk
            // 
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btOk.ForeColor = System.Drawing.Color.White;
            this.btOk.Image = global::GarbeZa.Properties.Resources.btLongGray;
            this.btOk.Location = new System.Drawing.Point(109, 136);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(80, 28);
            this.btOk.TabIndex = 2;
            this.btOk.Text = "Update";
            this.btOk.UseVisualStyleBackColor = true;
            // 
            // lbl_2
            // 
            this.lbl_2.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl_2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_2.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lbl_2.Location = new System.Drawing.Point(195, 78);
            this.lbl_2.Name = "lbl_2";
            this.lbl_2.Size = new System.Drawing.Size(184, 32);
            this.lbl_2.TabIndex = 23;
            this.lbl_2.Text = "Diff";
            this.lbl_2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblDiff
            // 
            this.lblDiff.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblDiff.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblDiff.Location = new System.Drawing.Point(9, 78);
            this.lblDiff.Name = "lblDiff";
            this.lblDiff.Size = new System.Drawing.Size(184, 32);
            this.lblDiff.TabIndex = 24;
            this.lblDiff.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // DlgMeter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(385, 194);
            this.Controls.Add(this.lblDiff);
            this.Controls.Add(this.lbl_2);
            this.Controls.Add(this.lblRemark);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.lbl_0);
            this.Controls.Add(this.txtPrevMeter);
            this.Controls.Add(this.lblBorder_0_1);
            this.Controls.Add(this.lbl_1);
            this.Controls.Add(this.txtNewMeter);
            this.Controls.Add(this.lblBorder_0_0);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgMeter";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "DlgMeter";
            this.Load += new System.EventHandler(this.DlgMeter_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lbl_0;
        private System.Windows.Forms.TextBox txtPrevMeter;
        private System.Windows.Forms.Label lblBorder_0_1;
        private System.Windows.Forms.Label lbl_1;
        private System.Windows.Forms.TextBox txtNewMeter;
        private System.Windows.Forms.Label lblBorder_0_0;
        private System.Windows.Forms.Label lblRemark;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Label lbl_2;
        private System.Windows.Forms.Label lblDiff;
    }
}
