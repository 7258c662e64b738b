namespace GarbeZa.Forms
{
	partial class DlgCashCalculator
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgCashCalculator));
            this.ct_Clean = new System.Windows.Forms.Button();
            this.bt_0 = new System.Windows.Forms.Button();
            this.bt_9 = new System.Windows.Forms.Button();
            this.bt_8 = new System.Windows.Forms.Button();
            this.bt_7 = new System.Windows.Forms.Button();
            this.bt_6 = new System.Windows.Forms.Button();
            this.bt_5 = new System.Windows.Forms.Button();
            this.bt_4 = new System.Windows.Forms.Button();
            this.bt_3 = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.bt_DecimalDot = new System.Windows.Forms.Button();
            this.bt_Devide = new System.Windows.Forms.Button();
            this.bt_Multiply = new System.Windows.Forms.Button();
            this.bt_Minus = new System.Windows.Forms.Button();
            this.bt_2 = new System.Windows.Forms.Button();
            this.bt_Plus = new System.Windows.Forms.Button();
            this.bt_Equal = new System.Windows.Forms.Button();
            this.bt_1 = new System.Windows.Forms.Button();
            this.txtResult = new System.Windows.Forms.Label();
            this.bt200NIS = new System.Windows.Forms.Button();
            this.bt100NIS = new System.Windows.Forms.Button();
            this.bt50NIS = new System.Windows.Forms.Button();
            this.bt20NIS = new System.Windows.Forms.Button();
            this.bt10NIS = new System.Windows.Forms.Button();
            this.bt5NIS = new System.Windows.Forms.Button();
            this.bt2NIS = new System.Windows.Forms.Button();
            this.bt1NIS = new System.Windows.Forms.Button();
            this.btOK2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ct_Clean
            // 
            this.ct_Clean.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.ct_Clean.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.ct_Clean.Location = new System.Drawing.Point(425, 323);
            this.ct_Clean.Name = "ct_Clean";
            this.ct_Clean.Size = new System.Drawing.Size(64, 65);
            this.ct_Clean.TabIndex = 35;
            this.ct_Clean.Text = "C";
            this.ct_Clean.UseVisualStyleBackColor = true;
            this.ct_Clean.Click += new System.EventHandler(this.ct_Clean_Click);
            // 
            // bt_0
            // 
            this.bt_0.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_0.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_0.Location = new System.Drawing.Point(495, 323);
            this.bt_0.Name = "bt_0";
            this.bt_0.Size = new System.Drawing.Size(64, 65);
            this.bt_0.TabIndex = 36;
            this.bt_0.Text = "0";
            this.bt_0.UseVisualStyleBackColor = true;
            this.bt_0.Click += new System.EventHandler(this.bt_0_Click);
            // 
            // bt_9
            // 
            this.bt_9.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_9.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_9.Location = new System.Drawing.Point(565, 252);
            this.bt_9.Name = "bt_9";
            this.bt_9.Size = new System.Drawing.Size(64, 65);
            this.bt_9.TabIndex = 33;
            this.bt_9.Text = "9";
            this.bt_9.UseVisualStyleBackColor = true;
            this.bt_9.Click += new System.EventHandler(this.bt_9_Click);
            // 
            // bt_8
            // 
            this.bt_8.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_8.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_8.Location = new System.Drawing.Point(495, 252);
            this.bt_8.Name = "bt_8";
            this.bt_8.Size = new System.Drawing.Size(64, 65);
            this.bt_8.TabIndex = 32;
            this.bt_8.Text = "8";
            this.bt_8.UseVisualStyleBackColor = true;
            this.bt_8.Click += new System.EventHandler(this.bt_8_Click);
            // 
            // bt_7
            // 
            this.bt_7.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_7.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_7.Location = new System.Drawing.Point(425, 252);
            this.bt_7.Name = "bt_7";
            this.bt_7.Size = new System.Drawing.Size(64, 65);
            this.bt_7.TabIndex = 31;
            this.bt_7.Text = "7";
            this.bt_7.UseVisualStyleBackColor = true;
            this.bt_7.Click += new System.EventHandler(this.bt_7_Click);
            // 
            // bt_6
            // 
            this.bt_6.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_6.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_6.Location = new System.Drawing.Point(565, 181);
            this.bt_6.Name = "bt_6";
            this.bt_6.Size = new System.Drawing.Size(64, 65);
            this.bt_6.TabIndex = 29;
            this.bt_6.Text = "6";
            this.bt_6.UseVisualStyleBackColor = true;
            this.bt_6.Click += new System.EventHandler(this.bt_6_Click);
            // 
            // bt_5
            // 
            this.bt_5.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_5.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_5.Location = new System.Drawing.Point(495, 181);
            this.bt_5.Name = "bt_5";
            this.bt_5.Size = new System.Drawing.Size(64, 65);
            this.bt_5.TabIndex = 28;
            this.bt_5.Text = "5";
            this.bt_5.UseVisualStyleBackColor = true;
            this.bt_5.Click += new System.EventHandler(this.bt_5_Click);
            // 
            // bt_4
            // 
            this.bt_4.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_4.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_4.Location = new System.Drawing.Point(425, 181);
            this.bt_4.Name = "bt_4";
            this.bt_4.Size = new System.Drawing.Size(64, 65);
            this.bt_4.TabIndex = 27;
            this.bt_4.Text = "4";
            this.bt_4.UseVisualStyleBackColor = true;
            this.bt_4.Click += new System.EventHandler(this.bt_4_Click);
            // 
            // bt_3
            // 
            this.bt_3.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_3.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_3.Location = new System.Drawing.Point(565, 110);
            this.bt_3.Name = "bt_3";
            this.bt_3.Size = new System.Drawing.Size(64, 65);
            this.bt_3.TabIndex = 25;
            this.bt_3.Text = "3";
            this.bt_3.UseVisualStyleBackColor = true;
            this.bt_3.Click += new System.EventHandler(this.bt_3_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btCancel.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.btCancel.Location = new System.Drawing.Point(565, 394);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(64, 65);
            this.btCancel.TabIndex = 22;
            this.btCancel.Text = "Cl";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btOK
            // 
            this.btOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btOK.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.btOK.Location = new System.Drawing.Point(425, 394);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(134, 65);
            this.btOK.TabIndex = 21;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            this.btOK.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btOK_KeyDown);
            // 
            // bt_DecimalDot
            // 
            this.bt_DecimalDot.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_DecimalDot.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_DecimalDot.Location = new System.Drawing.Point(565, 323);
            this.bt_DecimalDot.Name = "bt_DecimalDot";
            this.bt_DecimalDot.Size = new System.Drawing.Size(64, 65);
            this.bt_DecimalDot.TabIndex = 37;
            this.bt_DecimalDot.Text = ".";
            this.bt_DecimalDot.UseVisualStyleBackColor = true;
            this.bt_DecimalDot.Click += new System.EventHandler(this.bt_DecimalDot_Click);
            // 
            // bt_Devide
            // 
            this.bt_Devide.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_Devide.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_Devide.Location = new System.Drawing.Point(635, 110);
            this.bt_Devide.Name = "bt_Devide";
            this.bt_Devide.Size = new System.Drawing.Size(64, 65);
            this.bt_Devide.TabIndex = 26;
            this.bt_Devide.Text = "/";
            this.bt_Devide.UseVisualStyleBackColor = true;
            this.bt_Devide.Click += new System.EventHandler(this.bt_Devide_Click);
            // 
            // bt_Multiply
            // 
            this.bt_Multiply.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_Multiply.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_Multiply.Location = new System.Drawing.Point(635, 181);
            this.bt_Multiply.Name = "bt_Multiply";
            this.bt_Multiply.Size = new System.Drawing.Size(64, 65);
            this.bt_Multiply.TabIndex = 30;
            this.bt_Multiply.Text = "*";
            this.bt_Multiply.UseVisualStyleBackColor = true;
            this.bt_Multiply.Click += new System.EventHandler(this.bt_Multiply_Click);
            // 
            // bt_Minus
            // 
            this.bt_Minus.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_Minus.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_Minus.Location = new System.Drawing.Point(635, 252);
            this.bt_Minus.Name = "bt_Minus";
            this.bt_Minus.Size = new System.Drawing.Size(64, 65);
            this.bt_Minus.TabIndex = 34;
            this.bt_Minus.Text = "-";
            this.bt_Minus.UseVisualStyleBackColor = true;
            this.bt_Minus.Click += new System.EventHandler(this.bt_Minus_Click);
            // 
            // bt_2
            // 
            this.bt_2.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_2.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_2.Location = new System.Drawing.Point(495, 110);
            this.bt_2.Name = "bt_2";
            this.bt_2.Size = new System.Drawing.Size(64, 65);
            this.bt_2.TabIndex = 24;
            this.bt_2.Text = "2";
            this.bt_2.UseVisualStyleBackColor = true;
            this.bt_2.Click += new System.EventHandler(this.bt_2_Click);
            // 
            // bt_Plus
            // 
            this.bt_Plus.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_Plus.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_Plus.Location = new System.Drawing.Point(635, 323);
            this.bt_Plus.Name = "bt_Plus";
            this.bt_Plus.Size = new System.Drawing.Size(64, 65);
            this.bt_Plus.TabIndex = 38;
            this.bt_Plus.Text = "+";
            this.bt_Plus.UseVisualStyleBackColor = true;
            this.bt_Plus.Click += new System.EventHandler(this.bt_Plus_Click);
            // 
            // bt_Equal
            // 
            this.bt_Equal.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_Equal.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_Equal.Location = new System.Drawing.Point(635, 394);
            this.bt_Equal.Name = "bt_Equal";
            this.bt_Equal.Size = new System.Drawing.Size(64, 65);
            this.bt_Equal.TabIndex = 39;
            this.bt_Equal.Text = "=";
            this.bt_Equal.UseVisualStyleBackColor = true;
            this.bt_Equal.Click += new System.EventHandler(this.bt_Equal_Click);
            this.bt_Equal.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bt_Equal_KeyDown);
            // 
            // bt_1
            // 
            this.bt_1.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt_1.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.bt_1.Location = new System.Drawing.Point(425, 110);
            this.bt_1.Name = "bt_1";
            this.bt_1.Size = new System.Drawing.Size(64, 65);
            this.bt_1.TabIndex = 23;
            this.bt_1.Text = "1";
            this.bt_1.UseVisualStyleBackColor = true;
            this.bt_1.Click += new System.EventHandler(this.bt_1_Click);
            // 
            // txtResult
            // 
            this.txtResult.BackColor = System.Drawing.Color.White;
            this.txtResult.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.txtResult.Location = new System.Drawing.Point(425, 31);
            this.txtResult.Name = "txtResult";
            this.txtResult.Size = new System.Drawing.Size(274, 64);
            this.txtResult.TabIndex = 20;
            this.txtResult.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bt200NIS
            // 
            this.bt200NIS.BackgroundImage = global::GarbeZa.Properties.Resources._200NIS;
            this.bt200NIS.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.bt200NIS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt200NIS.Location = new System.Drawing.Point(14, 110);
            this.bt200NIS.Name = "bt200NIS";
            this.bt200NIS.Size = new System.Drawing.Size(180, 90);
            this.bt200NIS.TabIndex = 40;
            this.bt200NIS.Text = "200";
            this.bt200NIS.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.bt200NIS.UseVisualStyleBackColor = true;
            this.bt200NIS.Click += new System.EventHandler(this.bt200NIS_Click);
            // 
            // bt100NIS
            // 
            this.bt100NIS.BackgroundImage = global::GarbeZa.Properties.Resources._100NIS;
            this.bt100NIS.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.bt100NIS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt100NIS.Location = new System.Drawing.Point(200, 110);
            this.bt100NIS.Name = "bt100NIS";
            this.bt100NIS.Size = new System.Drawing.Size(180, 90);
            this.bt100NIS.TabIndex = 41;
            this.bt100NIS.Text = "100";
            this.bt100NIS.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.bt100NIS.UseVisualStyleBackColor = true;
            this.bt100NIS.Click += new System.EventHandler(this.bt100NIS_Click);
            // 
            // bt50NIS
            // 
            this.bt50NIS.BackgroundImage = global::GarbeZa.Properties.Resources._50NIS2;
            this.bt50NIS.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.bt50NIS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt50NIS.Location = new System.Drawing.Point(14, 206);
            this.bt50NIS.Name = "bt50NIS";
            this.bt50NIS.Size = new System.Drawing.Size(180, 90);
            this.bt50NIS.TabIndex = 42;
            this.bt50NIS.Text = "50";
            this.bt50NIS.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.bt50NIS.UseVisualStyleBackColor = true;
            this.bt50NIS.Click += new System.EventHandler(this.bt50NIS_Click);
            // 
            // bt20NIS
            // 
            this.bt20NIS.BackgroundImage = global::GarbeZa.Properties.Resources._20NIS;
            this.bt20NIS.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.bt20NIS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt20NIS.Location = new System.Drawing.Point(200, 206);
            this.bt20NIS.Name = "bt20NIS";
            this.bt20NIS.Size = new System.Drawing.Size(180, 90);
            this.bt20NIS.TabIndex = 43;
            this.bt20NIS.Text = "20";
            this.bt20NIS.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.bt20NIS.UseVisualStyleBackColor = true;
            this.bt20NIS.Click += new System.EventHandler(this.bt20NIS_Click);
            // 
            // bt10NIS
            // 
            this.bt10NIS.BackgroundImage = global::GarbeZa.Properties.Resources._10INS;
            this.bt10NIS.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt10NIS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt10NIS.Location = new System.Drawing.Point(14, 302);
            this.bt10NIS.Name = "bt10NIS";
            this.bt10NIS.Size = new System.Drawing.Size(65, 65);
            this.bt10NIS.TabIndex = 44;
            this.bt10NIS.Text = "10";
            this.bt10NIS.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.bt10NIS.UseVisualStyleBackColor = true;
            this.bt10NIS.Click += new System.EventHandler(this.bt10NIS_Click);
            // 
            // bt5NIS
            // 
            this.bt5NIS.BackgroundImage = global::GarbeZa.Properties.Resources._5INS;
            this.bt5NIS.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt5NIS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt5NIS.Location = new System.Drawing.Point(129, 302);
            this.bt5NIS.Name = "bt5NIS";
            this.bt5NIS.Size = new System.Drawing.Size(65, 65);
            this.bt5NIS.TabIndex = 45;
            this.bt5NIS.Text = "5";
            this.bt5NIS.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.bt5NIS.UseVisualStyleBackColor = true;
            this.bt5NIS.Click += new System.EventHandler(this.bt5NIS_Click);
            // 
            // bt2NIS
            // 
            this.bt2NIS.BackgroundImage = global::GarbeZa.Properties.Resources._2NIS;
            this.bt2NIS.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.bt2NIS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt2NIS.Location = new System.Drawing.Point(200, 302);
            this.bt2NIS.Name = "bt2NIS";
            this.bt2NIS.Size = new System.Drawing.Size(65, 65);
            this.bt2NIS.TabIndex = 46;
            this.bt2NIS.Text = "2";
            this.bt2NIS.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.bt2NIS.UseVisualStyleBackColor = true;
            this.bt2NIS.Click += new System.EventHandler(this.bt2NIS_Click);
            // 
            // bt1NIS
            // 
            this.bt1NIS.BackgroundImage = global::GarbeZa.Properties.Resources._1INS;
            this.bt1NIS.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.bt1NIS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.bt1NIS.Location = new System.Drawing.Point(315, 302);
            this.bt1NIS.Name = "bt1NIS";
            this.bt1NIS.Size = new System.Drawing.Size(65, 65);
            this.bt1NIS.TabIndex = 47;
            this.bt1NIS.Text = "1";
            this.bt1NIS.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.bt1NIS.UseVisualStyleBackColor = true;
            this.bt1NIS.Click += new System.EventHandler(this.bt1NIS_Click);
            // 
            // btOK2
            // 
            this.btOK2.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btOK2.Image = global::GarbeZa.Properties.Resources.btTouchSmall;
            this.btOK2.Location = new System.Drawing.Point(14, 394);
            this.btOK2.Name = "btOK2";
            this.btOK2.Size = new System.Drawing.Size(134, 65);
            this.btOK2.TabIndex = 48;
            this.btOK2.Text = "OK";
            this.btOK2.UseVisualStyleBackColor = true;
            this.btOK2.Click += new System.EventHandler(this.btOK2_Click);
            this.btOK2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btOK2_KeyDown);
            // 
            // DlgCashCalculator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::GarbeZa.Properties.Resources.Main_Bk;
            this.ClientSize = new System.Drawing.Size(717, 513);
            this.Controls.Add(this.btOK2);
            this.Controls.Add(this.bt1NIS);
            this.Controls.Add(this.bt2NIS);
            this.Controls.Add(this.bt5NIS);
            this.Controls.Add(this.bt10NIS);
            this.Controls.Add(this.bt20NIS);
            this.Controls.Add(this.bt50NIS);
            this.Controls.Add(this.bt100NIS);
            this.Controls.Add(this.bt200NIS);
            this.Controls.Add(this.ct_Clean);
            this.Controls.Add(this.bt_0);
            this.Controls.Add(this.bt_9);
            this.Controls.Add(this.bt_8);
            this.Controls.Add(this.bt_7);
            this.Controls.Add(this.bt_6);
            this.Controls.Add(this.bt_5);
            this.Controls.Add(this.bt_4);
            this.Controls.Add(this.bt_3);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.bt_DecimalDot);
            this.Controls.Add(this.bt_Devide);
            this.Controls.Add(this.bt_Multiply);
            this.Controls.Add(this.bt_Minus);
            this.Controls.Add(this.bt_2);
            this.Controls.Add(this.bt_Plus);
            this.Controls.Add(this.bt_Equal);
            this.Controls.Add(this.bt_1);
            this.Controls.Add(this.txtResult);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgCashCalculator";
            this.Text = "DlgCashCalculator";
            this.Load += new System.EventHandler(this.DlgCashCalculator_Load);
            this.ResumeLayout(false);

		}

        #endregion

        private System.Windows.Forms.Button ct_Clean;
		private System.Windows.Forms.Button bt_0;
		private System.Windows.Forms.Button bt_9;
		private System.Windows.Forms.Button bt_8;
		private System.Windows.Forms.Button bt_7;
		private System.Windows.Forms.Button bt_6;
		private System.Windows.Forms.Button bt_5;
		private System.Windows.Forms.Button bt_4;
		private System.Windows.Forms.Button bt_3;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button bt_DecimalDot;
		private System.Windows.Forms.Button bt_Devide;
		private System.Windows.Forms.Button bt_Multiply;
		private System.Windows.Forms.Button bt_Minus;
		private System.Windows.Forms.Button bt_2;
		private System.Windows.Forms.Button bt_Plus;
		private System.Windows.Forms.Button bt_Equal;
		private System.Windows.Forms.Button bt_1;
		private System.Windows.Forms.Label txtResult;
        private System.Windows.Forms.Button bt200NIS;
        private System.Windows.Forms.Button bt100NIS;
        private System.Windows.Forms.Button bt50NIS;
        private System.Windows.Forms.Button bt20NIS;
        private System.Windows.Forms.Button bt10NIS;
        private System.Windows.Forms.Button bt5NIS;
        private System.Windows.Forms.Button bt2NIS;
        private System.Windows.Forms.Button bt1NIS;
        private System.Windows.Forms.Button btOK2;
    }
}
