/*
 * Shows the cash received and the change due, formatted with two decimals, in a borderless topmost
 * popup that closes itself about four seconds after construction while the progress bar counts
 * down.
 */
using System;
using System.Windows.Forms;

namespace GarbeZa.Forms
{
	public partial class DlgCashExcess : Form
	{
		/// <summary>
		/// Set when the form is constructed, so the four-second limit counts from construction, not
		/// from showing.
		/// </summary>
		private DateTime _dtStart = DateTime.Now;

		public DlgCashExcess(EZMisc.CInfoToken _Token, decimal cCashReceivedFromCustomer , decimal cCashChangeToCustomer)
		{
			InitializeComponent();
            

			lblcCashReceivedFromCustomer.Text = cCashReceivedFromCustomer.ToString("N2");
            lblcCashChangeToCustomer.Text = cCashChangeToCustomer.ToString("N2");

			progressBar1.Value = 8;
			progressBar1.Maximum = 8;
			progressBar1.Step = 1;
			timer1.Enabled = true;
		}

		private void btOK_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void DlgCashExcess_Load(object sender, EventArgs e)
		{
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			TimeSpan v = DateTime.Now - _dtStart;

			if ((int)(v.Seconds * 1000 + v.Milliseconds) > 4000)
			{
				timer1.Enabled = false;
				this.Close();
				return;
			}

			// With the 500 ms interval, the bar falls one step per tick from 8 and is refilled to
			// the maximum if it reaches 0 before closing.
			if (progressBar1.Value == 0)
			{
				progressBar1.Value = progressBar1.Maximum;
			}
			else
			{
				progressBar1.Value -= 1;
			}
		}
	}
}
