/*
 * Hosts an HTML activity-timing board in a WebBrowser and acts as the bridge between the page's
 * script and an ActivityTimingView that holds the board logic. On load it restores the saved
 * window geometry, builds the page HTML with image, CSS and language substitutions, and exposes
 * itself to script so page handlers reach its public methods. Once the document finishes loading,
 * the view draws the board; later script callbacks are forwarded to the view with exceptions
 * swallowed. Switch swaps the view between ActivityTimingView and ActivityTimingWorkersView while
 * carrying the timings across, and a Token flag marks the form as open from construction until
 * close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using GalvaRix;

namespace GarbeZa.Forms
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public partial class ActivityTimingNew : Form
    {
        /// <summary>
        /// Current view; Switch replaces it, so every forwarding method always reaches whichever
        /// view is active at call time.
        /// </summary>
        private ActivityTimingView _View;

        public ActivityTimingNew(ActivityTimingView View)
        {
            _View = View;
            InitializeComponent();
            // Shared flag on the Token, set here and cleared in OnFormClosed.
            _View.Token.bIsOpen_ActivityTiming = true;
        }

        #region Events
        private void OnResizeEnd(object sender, EventArgs e)
        {
            try
            {
                // Stored as "Width,Height,Left,Top", e.g. "457,471,100,50"; OnLoad reads the
                // fields back in that index order.
                _View.Local.SetParam(Name + "Size", Width.ToString() + ',' + Height.ToString() + ',' + Left.ToString() + ',' + Top.ToString());
            }
            catch { }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            try
            {
                // Lets page script call this form's public methods through window.external, which
                // is why the class is marked ComVisible.
                webBrowser1.ObjectForScripting = this;

                #region Initialize form window
                try
                {
                    // If the saved value is missing or has fewer than four parts, the exception is
                    // caught and the remaining assignments, including the translated title, are
                    // skipped.
                    string[] S = _View.Local.GetParam(Name + "Size")
                        .Split(new char[] { ',' });
                    Height = Convert.ToInt32(S[1]);
                    Width = Convert.ToInt32(S[0]);
                    Left = Convert.ToInt32(S[2]);
                    Top = Convert.ToInt32(S[3]);
                    Text = _View.Translate("ActivityTiming");
                }
                catch { }
                #endregion Initialize form window

                String FullHTML = null;
                FullHTML = CalvoNix.CWasMisc.InnerHTML("ActivityTimingNew.htm", _View.Local, _View.Token, _View.Token.eLang);
                // Rewrites every occurrence of bt_Click in the page so handlers call this form's
                // bt_Click through the scripting object.
                FullHTML = FullHTML.Replace("bt_Click", "window.external.bt_Click");
                FullHTML = FullHTML.Replace("Images/", _View.Token.sImagesDir);
                FullHTML = FullHTML.Replace("Css\\", _View.Token.sCssDir);


                // Hebrew uses Hotel.css; any other language uses a numbered file, e.g. iLang 2
                // gives Hotel_2.css.
                FullHTML = FullHTML.Replace(
                    "Default.css",
                    (_View.Token.eLang == EldeTro.eLang_t.Heb) ? "Hotel.css" : "Hotel_" + _View.Token.iLang + ".css"
                    );
                webBrowser1.DocumentText = FullHTML;
                // The board is drawn only once the document has finished loading, not when
                // DocumentText is assigned.
                webBrowser1.DocumentCompleted += WebBrowser1_DocumentCompleted;
            }
            catch (Exception)
            {
            }
        }

        private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                LoadBoard();
            }
            catch (Exception)
            {
            }
        }

        #endregion Events



        #region Methods
        protected void LoadBoard()
        {
            _View.LoadBoard();
        }

        public virtual void OnTimeEndChange()
        {
            try
            {
                _View.OnTimeEndChange();
            }
            catch { }
        }

        public void OnTimeStartChange()
        {
            try
            {
                _View.OnTimeStartChange();
            }
            catch { }
        }


        #endregion Methods

        #region Properties
        public DateTime Date
        {
            get
            {
                return _View.Date;
            }
        }

        /// <summary>
        /// Builds a new dictionary on each read, grouping the view's timings by ActivityId in their
        /// original order; e.g. activities with ids 3, 5, 3 give {3: [first, third], 5: [second]}.
        /// </summary>
        public Dictionary<short, List<GalvaRix.Timing.Activity>> Timings
        {
            get
            {
                Dictionary<short, List<GalvaRix.Timing.Activity>> Result = new Dictionary<short, List<GalvaRix.Timing.Activity>>();
                foreach (GalvaRix.Timing.Activity A in _View.Timings)
                {
                    if (!Result.ContainsKey(A.ActivityId))
                    {
                        Result[A.ActivityId] = new List<GalvaRix.Timing.Activity>();
                    }
                    Result[A.ActivityId].Add(A);
                }
                return Result;
            }
        }

        public String TimingsAsString
        {
            get
            {
                return _View.TimingsAsString;
            }
        }

        public GalvaRix.ClstActivities TimingsAsActivities
        {
            get
            {
                return _View.TimingsAsActivities;
            }
        }
        #endregion Properties

        #region Property
        public System.Windows.Forms.WebBrowser WebBrowser
        {
            get
            {
                return webBrowser1;
            }
        }
        #endregion



        /// <summary>
        /// Only the part before the first ';' selects the action, e.g. "btSwitch;7" runs Switch;
        /// unmatched ids go to the view with the full string.
        /// </summary>
        public void bt_Click(String Id)
        {
            try
            {
                switch (Id.Split(';')[0])
                {
                    case "btCancel":
                        OnCloseClick();
                        break;
                    case "btUpdate":
                        OnUpdateClick();
                        break;
                    case "btSwitch":
                        Switch();
                        break;
                    default:
                        _View.bt_Click(Id);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        public void OnChange(String Id)
        {
            try
            {
                _View.OnChange(Id);
            }
            catch (Exception)
            {
            }
        }

        private void OnCloseClick()
        {
            // Setting DialogResult on a form shown with ShowDialog closes it and returns this
            // value to the caller.
            DialogResult = DialogResult.Cancel;
        }

        private void OnUpdateClick()
        {
            DialogResult = DialogResult.OK;
        }

        public void OnGroupActivityClick(String Id)
        {
            try
            {
                _View.OnGroupActivityClick(Id);
            }
            catch { }
        }

        public void OnGroupTreatTypeChange(String Id)
        {
            try
            {
                _View.OnGroupTreatTypeChange(Id);
            }
            catch { }
        }

        public void OnGroupTimeStartChange(String Id)
        {
            try
            {
                _View.OnGroupTimeStartChange(Id);
            }
            catch { }
        }

        public void OnMouseEnter(String Id)
        {
            try
            {
                // Hover styling is applied by the view to the cells tied to Id; OnMouseOut
                // restores the plain enabled class.
                _View.SetCellsClass(Id, "ActvTimingMatrixCell_Enabled_Hover");
            }
            catch { }
        }
        public void OnMouseOut(String Id)
        {
            try
            {
                _View.SetCellsClass(Id, "ActvTimingMatrixCell_Enabled");
            }
            catch { }
        }

        public virtual void OnCellMouseEnter(String Id)
        {
            try
            {
                _View.OnCellMouseEnter(Id);
            }
            catch { }
        }

        public void OnDragStart(String Id)
        {
            try
            {
                _View.OnDragStart(Id);
            }
            catch { }
        }

        public virtual void OnDrop(String Id)
        {
            try
            {
                _View.OnDrop(Id);
            }
            catch { }
        }

        public void OnQuantChange()
        {
            try
            {
                _View.OnQuantChange();
            }
            catch { }
        }

        /// <summary>
        /// The view's own Switch runs first, then its WorkersView value decides which view type to
        /// build next.
        /// </summary>
        protected void Switch()
        {
            _View.Switch();
            // Timings are taken from the old board before _View is replaced, since the new view's
            // board is filled from them below.
            List<GalvaRix.Timing.Activity> Timings = _View.Board.SpaTimings;
            if (_View.WorkersView)
            {
                _View = new ActivityTimingView
                    (_View.Local
                , _View.Data
                , _View.Token
                , _View.Board.ItemId
                , _View.Board.OrdeId
                , _View.Board.StartDay
                , _View.Board.Qty
                , _View.Board.AddsLineId
                , _View.Board.AddsRowId
                , _View.Board.ExtraId
                , _View.Board.ExtraDept
                , _View.Board.ExtraSubDept
                , _View.Board.ExtraDesc
                , _View.Board.ExtraDuration
                , _View.Board.LimitStart
                , _View.Board.LimitEnd
                , _View.Board.SubItemId
                , (GalvaRix.Timing.Activity)null
                );
            }
            else
            {
                // ActivityTimingWorkersView is assigned to _View, so it is an ActivityTimingView,
                // and every forwarding method keeps working after the swap.
                _View = new ActivityTimingWorkersView
                    (_View.Data
                    , _View.Local
                    , _View.Token
                    , _View.Board.ItemId
                    , _View.Board.OrdeId
                    , _View.Board.StartDay
                    , _View.Board.Qty
                    , _View.Board.AddsLineId
                    , _View.Board.AddsRowId
                    , _View.Board.ExtraId
                    , _View.Board.ExtraDept
                    , _View.Board.ExtraSubDept
                    , _View.Board.ExtraDesc
                    , _View.Board.ExtraDuration
                    , _View.Board.LimitStart
                    , _View.Board.LimitEnd
                    , _View.Board.SubItemId
                    , null
                    );
                // The workers view keeps only timings with a therapist whose WorkerId is positive;
                // the other view receives the full list.
                Timings = Timings.Where(T => (T.Therapist != null) && (T.Therapist.WorkerId > 0)).ToList();
            }

            _View.Board.Timings = Timings;

            // Parent links the new view back to this form before the board is redrawn with the
            // carried-over timings.
            _View.Parent = this;
            LoadBoard();
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Clears the open flag set in the constructor; an exception here is swallowed so
                // closing still completes.
                _View.Token.bIsOpen_ActivityTiming = false;
            }
            catch { }
        }
    }
}
