/*
 * Backs the cash register form with a cached report setting, a show/hide helper for elements in
 * its four embedded browser documents, disposal, and the control layout. The setting is read once
 * from the parameter store. The helper searches the browsers in a fixed order.
 */
#region using
using GalvaRix.Timing;
using EZdb;
using EZMisc;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
#endregion using
namespace GarbeZa.Forms
{
    public partial class CashRegister : Form
    {
        #region Reports settings

        /// <summary>
        /// Read from _mdb for _iResItemId on first access, then cached in the nullable field. It is
        /// true only when the stored text equals true.ToString(), "True".
        /// </summary>
        private bool _bOnCoupon_BonsPerPerson
        {
            get
            {
                if (!__bOnCoupon_BonsPerPerson.HasValue)
                {
                    __bOnCoupon_BonsPerPerson = _mdb.GetParam(_iResItemId, "bOnCoupon_BonsPerPerson") == true.ToString();
                }
                return __bOnCoupon_BonsPerPerson.Value;
            }
        }
        #endregion Reports settings
        /// <summary>
        /// Checks webBrowser1, wbItemsList, wbLeft_Bottom, then wbRigntBottom; the first document
        /// holding sId runs its page's Show or Hide script, and later ones are skipped.
        /// </summary>
        private bool ShowHide(string sId, bool bShow)
        {
            HtmlElement T = webBrowser1.Document.GetElementById(sId);
            if (T != null)
            {
                webBrowser1.Document.InvokeScript((bShow) ? "Show" : "Hide", new string[] { T.Id });
            }
            if (T == null)
            {
                T = wbItemsList.Document.GetElementById(sId);
                if (T != null)
                {
                    wbItemsList.Document.InvokeScript((bShow) ? "Show" : "Hide", new string[] { T.Id });
                }
            }
            if (T == null)
            {
                T = wbLeft_Bottom.Document.GetElementById(sId);
                if (T != null)
                {
                    wbLeft_Bottom.Document.InvokeScript((bShow) ? "Show" : "Hide", new string[] { T.Id });
                }
            }
            if (T == null)
            {
                T = wbRigntBottom.Document.GetElementById(sId);
                if (T != null)
                {
                    wbRigntBottom.Document.InvokeScript((bShow) ? "Show" : "Hide", new string[] { T.Id });
                }
            }

            // Records the state on the element; bShow is returned even when no document had the
            // id.
            if (T != null)
            {
                T.SetAttribute("bIsShown", bShow.ToString());
            }

            return bShow;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each panel stacks a filling browser over a 150-pixel bottom one.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CashRegister));
            this.splitContainer_Main = new System.Windows.Forms.SplitContainer();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.wbRigntBottom = new System.Windows.Forms.WebBrowser();
            this.wbItemsList = new System.Windows.Forms.WebBrowser();
            this.wbLeft_Bottom = new System.Windows.Forms.WebBrowser();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.splitContainer_Main.Panel1.SuspendLayout();
            this.splitContainer_Main.Panel2.SuspendLayout();
            this.splitContainer_Main.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer_Main
            // 
            this.splitContainer_Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer_Main.Location = new System.Drawing.Point(0, 0);
            this.splitContainer_Main.Name = "splitContainer_Main";
            // 
            // splitContainer_Main.Panel1
            // 
            this.splitContainer_Main.Panel1.Controls.Add(this.webBrowser1);
            this.splitContainer_Main.Panel1.Controls.Add(this.wbRigntBottom);
            this.splitContainer_Main.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            // 
            // splitContainer_Main.Panel2
            // 
            this.splitContainer_Main.Panel2.Controls.Add(this.wbItemsList);
            this.splitContainer_Main.Panel2.Controls.Add(this.wbLeft_Bottom);
            this.splitContainer_Main.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.splitContainer_Main.Size = new System.Drawing.Size(784, 493);
            this.splitContainer_Main.SplitterDistance = 400;
            this.splitContainer_Main.SplitterWidth = 1;
            this.splitContainer_Main.TabIndex = 0;
            this.splitContainer_Main.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer_Main_SplitterMoved);
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new System.Drawing.Size(400, 343);
            this.webBrowser1.TabIndex = 1;
            // 
            // wbRigntBottom
            // 
            this.wbRigntBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.wbRigntBottom.Location = new System.Drawing.Point(0, 343);
            this.wbRigntBottom.MinimumSize = new System.Drawing.Size(20, 20);
            this.wbRigntBottom.Name = "wbRigntBottom";
            this.wbRigntBottom.ScrollBarsEnabled = false;
            this.wbRigntBottom.Size = new System.Drawing.Size(400, 150);
            this.wbRigntBottom.TabIndex = 0;
            // 
            // wbItemsList
            // 
            this.wbItemsList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wbItemsList.Location = new System.Drawing.Point(0, 0);
            this.wbItemsList.MinimumSize = new System.Drawing.Size(20, 20);
            this.wbItemsList.Name = "wbItemsList";
            this.wbItemsList.ScrollBarsEnabled = false;
            this.wbItemsList.Size = new System.Drawing.Size(383, 343);
            this.wbItemsList.TabIndex = 5;
            // 
            // wbLeft_Bottom
            // 
            this.wbLeft_Bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.wbLeft_Bottom.Location = new System.Drawing.Point(0, 343);
            this.wbLeft_Bottom.MinimumSize = new System.Drawing.Size(20, 20);
            this.wbLeft_Bottom.Name = "wbLeft_Bottom";
            this.wbLeft_Bottom.ScrollBarsEnabled = false;
            this.wbLeft_Bottom.Size = new System.Drawing.Size(383, 150);
            this.wbLeft_Bottom.TabIndex = 4;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // CashRegister
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 493);
            this.Controls.Add(this.splitContainer_Main);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CashRegister";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "CashRegister";
            this.Deactivate += new System.EventHandler(this.CashRegister_Deactivate);
            this.Load += new System.EventHandler(this.CashRegister_Load);
            this.Activated += new System.EventHandler(this.CashRegister_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CashRegister_FormClosed);
            this.Leave += new System.EventHandler(this.CashRegister_Leave);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CashRegister_FormClosing);
            this.ResizeEnd += new System.EventHandler(this.CashRegister_ResizeEnd_1);
            this.splitContainer_Main.Panel1.ResumeLayout(false);
            this.splitContainer_Main.Panel2.ResumeLayout(false);
            this.splitContainer_Main.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
