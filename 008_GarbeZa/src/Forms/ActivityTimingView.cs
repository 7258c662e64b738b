/*
 * Drives an HTML scheduling page hosted in a WinForms WebBrowser. It renders a DailySpaBoard into
 * the page through XSL transforms, then handles the callbacks the page raises through
 * window.external: clicks routed by bt_Click, changes routed by OnChange, and mouse, drag and drop
 * events. Each handler reads its state from DOM attributes such as selectedvalue, selectedindex,
 * rawdate, rowcol and loaded. It then changes the board through Remove, AddMulti or AddSingle,
 * sets TimingsNo to -1 and calls LoadBoard to redraw. Element ids carry grid positions as
 * "prefix;row;col[;...]", which RowCol and the many Split(';') calls decode. Parent must be set
 * before any handler runs, because every DOM access goes through _Parent.WebBrowser. _Board exists
 * only after the long constructor, Move, NewBoard, auto scheduling or recurrence has built one.
 */
using GalvaRix;
using GalvaRix.Timing;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Provider of <c>View</c> functional part. Contains calls to open forms and HTML manipulations.
    /// </summary>
    public class ActivityTimingView
    {
        /// <summary>
        /// Passed on to XslFactory when locating style sheets and to frmCalendar1 when a date is
        /// picked; this class never uses it for anything else.
        /// </summary>
        protected readonly CMdb _Local;
        protected readonly CInfoToken _Token;
        protected readonly CDBInterface _Data;
        /// <summary>
        /// The board that every render and handler reads. It is replaced wholesale by Move,
        /// OnAutoScheduleClick and OnRecurrenceClick, so any reference to a previous board kept
        /// elsewhere goes stale after those calls.
        /// </summary>
        protected DailySpaBoard _Board;
        /// <summary>
        /// Translation cache keyed by the lower-cased word, filled lazily by Translate(String) so
        /// each word costs one database lookup per instance.
        /// </summary>
        protected Dictionary<String, String> _Dic;
        /// <summary>
        /// Message cache keyed by message number, filled lazily by Translate(Int32) in the same way
        /// as the word cache.
        /// </summary>
        protected Dictionary<Int32, String> _Msg;
        /// <summary>
        /// Form hosting the WebBrowser; DocElement, AddOption, DepleteDdl and the calendar dialogs
        /// all go through it, so it must be set through Parent before any of them run.
        /// </summary>
        protected ActivityTimingNew _Parent;
        /// <summary>
        /// Snapshot of the activity that PopEdit took off the board when the edit panel opened.
        /// OnEditActivityCloseClick adds it back when the user cancels.
        /// </summary>
        protected Activity _Removed;
        /// <summary>
        /// Id of the cell where a drag began, set by OnDragStart. OnDrop reads it and always clears
        /// it in its finally block, so each drag is used at most once.
        /// </summary>
        protected String _DragSource;

        /// <summary>
        /// Write-only link to the hosting form; nothing in this class works against the page until
        /// it is assigned.
        /// </summary>
        public ActivityTimingNew Parent
        {
            set { _Parent = value; }
        }

        /// <summary>
        /// Constructs an instance of provider class
        /// </summary>
        /// <param name="Local"><see cref="CMdb"/> instance</param>
        /// <param name="Token"><see cref="CInfoToken"/> instance to hold some environment parameters</param>
        /// <param name="Data"><see cref="CDBInterface"/> instance to connect to the data server</param>
        public ActivityTimingView( CMdb Local, CInfoToken Token, CDBInterface Data )
        {
            // This constructor leaves _Board null, so LoadBoard and every grid handler need a
            // board built by the other constructor or by NewBoard before they are called.
            _Local = Local;
            _Token = Token;
            _Data = Data;
            _Dic = new Dictionary<String, String>( );
            _Msg = new Dictionary<Int32, String>( );
        }

        /// <summary>
        /// Constructs an instance of provider class, sey some environment variables and create a <see cref="DailySpaBoard"/> instance
        /// </summary>
        /// <param name="Local"></param>
        /// <param name="Data"></param>
        /// <param name="Token"></param>
        /// <param name="ItemId"></param>
        /// <param name="OrdeId"></param>
        /// <param name="StartDay"></param>
        /// <param name="Qty"></param>
        /// <param name="AddsLineId"></param>
        /// <param name="AddsRowId"></param>
        /// <param name="ExtraId"></param>
        /// <param name="ExtraDept"></param>
        /// <param name="ExtraSubDept"></param>
        /// <param name="ExtraDesc"></param>
        /// <param name="ExtraDuration"></param>
        /// <param name="LimitStart"></param>
        /// <param name="LimitEnd"></param>
        /// <param name="SubItemId"></param>
        /// <param name="Guess"></param>
        public ActivityTimingView( CMdb Local, CDBInterface Data, CInfoToken Token,
            Int16 ItemId, Int32 OrdeId, DateTime StartDay, Int16 Qty, Int32 AddsLineId, Int32 AddsRowId, Int16 ExtraId, 
            Int16 ExtraDept, Int16 ExtraSubDept, String ExtraDesc, Int16 ExtraDuration, DateTime LimitStart, DateTime LimitEnd,
            Int32 SubItemId, Activity Guess )
            : this( Local, Token, Data )
        {
            // Display is read from the parameter table at construction and handed to the board,
            // together with the Guess activity. NewBoard and Switch pass null instead of a guess.
            _Board = new DailySpaBoard( (Data as BCDBInterface), (Int16)_Token.eLang, ItemId, OrdeId, StartDay, Qty, AddsLineId, AddsRowId, ExtraId, ExtraDept,
                ExtraSubDept, ExtraDesc, ExtraDuration, LimitStart, LimitEnd, SubItemId, Guess, Display );
        }

        /// <summary>
        /// Reads parameter "Last_ActvBoardDisplay_Spa" under id 0, converts its text to a byte and
        /// casts it to the display enum. A value that is not a number from 0 to 255 makes
        /// Convert.ToByte throw. The parameter is read again on every access, because nothing
        /// caches it.
        /// </summary>
        protected eActvBoardDisplay_t Display
        {
            get { return (eActvBoardDisplay_t)System.Convert.ToByte( ( _Data as BCDBInterface ).Params( (Int16)0, "Last_ActvBoardDisplay_Spa" ).sValue ); }
        }

        /// <summary>
        /// Translate a word into language the operator set
        /// </summary>
        /// <param name="Word">Word to be translated</param>
        /// <returns>The translated form as set in data base</returns>
        public String Translate( String Word )
        {
            // The word is lower-cased before the lookup, so "Select" and "select" share one cache
            // entry and return the same text. A null word throws here.
            Word = Word.ToLower( );
            try
            {
                // A cache miss throws KeyNotFoundException, which the empty catch swallows.
                // Control then falls through to the database lookup below, whose result is stored
                // so the next call hits the cache.
                return _Dic[Word];
            }
            catch
            {
            }
            _Dic[Word] = ( _Data as BCDBInterface ).Translate( Word, _Token.eLang );
            return _Dic[Word];
        }

        /// <summary>
        /// Same lazy caching as the word overload, but keyed by message number and filled from the
        /// data interface's Msg lookup in the operator's language.
        /// </summary>
        public String Translate( Int32 Msg )
        {
            try
            {
                return _Msg[Msg];
            }
            catch
            {
            }
            _Msg[Msg] = ( _Data as BCDBInterface ).Msg( Msg, _Token.eLang );
            return _Msg[Msg];
        }

        /// <summary>
        /// Request <see cref="DailySpaBoard"/> to render itself as HTML
        /// </summary>
        public void LoadBoard()
        {
            // MyBoardTimings is cleared before anything is rendered. OnGuestChange, OnRemarkChange
            // and Move clear it the same way whenever the board's timings have changed.
            _Board.MyBoardTimings = null;
            ExtraDesc = String.Format( "{0}({1})", _Board.ExtraDesc, _Board.Qty );
            // Message 1971 is used as a format string with one argument, the quantity still to be
            // placed. For example, Qty 5 and TimingsNo 2 put 3 into its placeholder. The outer
            // Format("{0}", ...) simply returns the translated text unchanged.
            ExtraLeft = String.Format( String.Format( "{0}", this.Translate( 1971 ) ), _Board.Qty - _Board.TimingsNo );
            // List and board markup are rebuilt from scratch on every call, so any DOM changes
            // made by the handlers since the last render, such as lazily filled drop-downs, are
            // discarded.
            List = ListHtml;
            BoardDiv = BoardHtml;
            // The section header styles are assigned from virtual getters that, in this class,
            // return the current style unchanged. A subclass can override them to restyle the
            // headers on each render.
            SpanViewBy.InnerHtml = ViewBy;
            RecurrenceArea_Header1.Style = RecurrenceAreaHeader1Style;
            RecurrenceArea_Header2.Style = RecurrenceAreaHeader2Style;
            GroupSchedArea_Header1.Style = GroupSchedArea_Header1Style;
            GroupSchedArea_Header2.Style = GroupSchedArea_Header2Style;
            // WorkersView is false in this class, so the switch button's tooltip reads the
            // translated "Attendants View" unless a subclass overrides WorkersView.
            SwitchTitle = WorkersView ? Translate( "CalendarRooms" ) : Translate( "Attendants View" );
        }

        /// <summary>
        /// Overridable hook for the first recurrence header's style. The base getter keeps whatever
        /// style the page already has.
        /// </summary>
        protected virtual String RecurrenceAreaHeader1Style
        {
            get
            {
                return RecurrenceArea_Header1.Style;
            }
        }

        protected virtual String RecurrenceAreaHeader2Style
        {
            get
            {
                return RecurrenceArea_Header2.Style;
            }
        }

        protected virtual String GroupSchedArea_Header1Style
        {
            get
            {
                return GroupSchedArea_Header1.Style;
            }
        }

        protected virtual String GroupSchedArea_Header2Style
        {
            get
            {
                return GroupSchedArea_Header2.Style;
            }
        }

        /// <summary>
        /// Label shown in the "lblBy" span, built from two translated words joined by a space.
        /// </summary>
        protected virtual String ViewBy
        {
            get { return String.Format( "{0} {1}", Translate( "By" ), Translate( "ByRoom" ) ); }
        }

        /// <summary>
        /// Serializes the board's ListAddSpaTimings to XML, loads it into an XmlDocument, and
        /// transforms it with the language-specific XSL that XslFactory resolves for XslList. The
        /// style sheet is loaded and compiled again on every access.
        /// </summary>
        protected String ListHtml
        {
            get
            {
                var serializer = new EzSerializer<SpaTimings>( );
                var Xml = serializer.Serialize( _Board.ListAddSpaTimings );
                XmlDocument XmlDoc = new XmlDocument( );
                XmlDoc.LoadXml( Xml );
                XslCompiledTransform MyXslTrans = new XslCompiledTransform( );
                var XslPath = XslFactory.XmlXslPath( _Token, _Local, _Token.eLang, XslList );
                MyXslTrans.Load( XslPath );
                StringWriter writer = new StringWriter( new StringBuilder( ) );
                MyXslTrans.Transform( XmlDoc, null, writer );
                // Relative "Images/" paths are pointed at the token's images folder, and bt_Click
                // handlers are rewritten to window.external.bt_Click so that clicks in the
                // generated list reach this class's bt_Click.
                return writer.ToString( ).Replace( "Images/", _Token.sImagesDir ).Replace( "bt_Click", "window.external.bt_Click" );
            }
        }

        /// <summary>
        /// Name of the style sheet for the timings list, resolved per language by XslFactory.
        /// Subclasses can return another file.
        /// </summary>
        protected virtual String XslList
        {
            get { return "ActivityTiming_ListNew.xsl"; }
        }

        /// <summary>
        /// Sets the tooltip of the "btSwitch" button; there is no getter.
        /// </summary>
        protected virtual String SwitchTitle
        {
            set
        {
                DocElement( "btSwitch" ).SetAttribute( "title", value );
            }
        }

        /// <summary>
        /// Same serialize-and-transform pipeline as ListHtml, applied to the board's BoardXml with
        /// the XslBoard sheet, including the same image and bt_Click rewrites.
        /// </summary>
        protected String BoardHtml
        {
            get
            {
                var serializer = new EzSerializer<SpaBoardXml>( );
                var Xml = serializer.Serialize( _Board.BoardXml );
                XmlDocument XmlDoc = new XmlDocument( );
                XmlDoc.LoadXml( Xml );
                XslCompiledTransform MyXslTrans = new XslCompiledTransform( );
                var XslPath = XslFactory.XmlXslPath( _Token, _Local, _Token.eLang, XslBoard );
                MyXslTrans.Load( XslPath );
                StringWriter writer = new StringWriter( new StringBuilder( ) );
                MyXslTrans.Transform( XmlDoc, null, writer );
                return writer.ToString( ).Replace( "Images/", _Token.sImagesDir ).Replace( "bt_Click", "window.external.bt_Click" );
            }
        }

        /// <summary>
        /// Style sheet used for the grid itself; overridable like XslList.
        /// </summary>
        protected virtual String XslBoard
        {
            get { return "Activities_Matrix.xsl"; }
        }

        /// <summary>
        /// When <code>DdlTreatment</code> has been pressed, create a drop dwon list box with relevant treatments
        /// </summary>
        public virtual void OnTreatClick( )
        {
            // Returns when the panel's treatment list is missing or already has items. The list is
            // therefore built only once after each PopEdit, which empties it.
            if( UlTreat == null || UlTreat.Children.Count > 0 )
                return;
            // rowcol was written by PopEdit as "bla;row;col", so RowCol returns the row and column
            // as its first two items.
            var Coords = RowCol( UlTreat.GetAttribute( "rowcol" ) );
            Int32 Row = Convert.ToInt32( Coords.Item1 );
            Int32 Col = Convert.ToInt32( Coords.Item2 );
            var Cell = _Board[Row, Col];
            // TryMoveNext throws when the board is not in its in-between state or no quantity is
            // left. The exception propagates to the caller and aborts the rest of this handler.
            if( !Cell.Filled )
                TryMoveNext( null );
            var Treatments = _Board.DeptTreatments( Cell.Dept );
            if( Treatments.Count > 0 )
            {
                UlTreat.InnerHtml = String.Empty;
                String Treats = null;
                for( int I = 0; I < Treatments.Count; I++ )
                {
                    Treatment Treatment = Treatments[I];
                    Treats += String.Format(
                        "<li id=\"liTreatSelected;{0}\" value=\"{1}\" onclick=\"window.external.bt_Click(this.id)\" style=\"cursor:pointer\">{2}</li>",
                        I, Treatment.TreatId, Treatment.Desc );
                } // for
                UlTreat.InnerHtml = Treats;
            }
            // For cells of type 7 or 17, an open worker list is closed and the worker reset to
            // "select". A worker picked for the previous treatment may not fit the new one.
            if ( Cell.Type == 7 || Cell.Type == 17 )
            {
                if( WorkersOpen )
                {
                    WorkersOpen = false;
                    SelectWorker( 0, Translate( "select" ) );
                }
            }
        }

        /// <summary>
        /// Grid version of the treatment drop-down. It fills the ddlTreat control at the id's row
        /// and column the first time it is opened, and the "loaded" attribute stops later clicks
        /// from rebuilding it.
        /// </summary>
        public virtual void OnTreatClick( String Id )
        {
            var Ul = DocElement( Id );
            if( Ul.GetAttribute( "loaded" ) == "true" )
                return;
            Ul.SetAttribute( "loaded", "true" );
            // Before loading, the control holds the option rendered by the style sheet, and its
            // value is the treatment currently stored for the cell. That value is kept so it can
            // be re-selected after the list is rebuilt.
            String SelectedValue = Ul.Children[0].GetAttribute( "value" );
            Ul.InnerHtml = String.Empty;
            var Coords = RowCol( Id );
            Int32 Row = Convert.ToInt32( Coords.Item1 );
            Int32 Col = Convert.ToInt32( Coords.Item2 );
            var Cell = _Board[Row, Col];
            // user did not choose all required information and she is now editing next cell
            if( !Cell.Filled )
                TryMoveNext( null );
            // editing a not-treatment cell
            if( Cell.Type != 3 && Cell.Type != 7 )
                return;
            // A "select" option with value 0 always comes first. Among the department's
            // treatments, the one matching the earlier value is marked selected, and the others
            // are plain options.
            AddOption( Ul, "0", Translate( "select" ) );
            var Treatments = _Board.DeptTreatments( Cell.Dept );           
            if( Treatments.Count > 0 )
            {
                for( int I = 0; I < Treatments.Count; I++ )
                {
                    Treatment Treatment = Treatments[I];
                    if( Treatment.TreatId.ToString() == SelectedValue )
                        AddSelected( Ul, Treatment.TreatId.ToString(), Treatment.Desc );
                    else
                        AddOption( Ul, Treatment.TreatId.ToString(), Treatment.Desc );
                } // for
            }
        }

        /// <summary>
        /// A value of 0 is shown as translated "Select"; any other value shows the clicked item's
        /// own text.
        /// </summary>
        public void OnTreatSelected( String Id )
        {
            Int64 TreatId = Convert.ToInt64( DocElement( Id ).GetAttribute( "value" ) );
            SelectTreat( TreatId, TreatId == 0 ? Translate( "Select" ) : DocElement( Id ).InnerText );
        }

        /// <summary>
        /// Shows the treatment span, hides the list and stores the chosen id and text in the list's
        /// selectedvalue and selectedstring attributes, which EditTiming reads later.
        /// </summary>
        private void SelectTreat( Int64 TreatId, String Desc )
        {
            SpanTreat.Style = "display:block";
            UlTreat.Style = "display:none";
            // Clearing the treatment always triggers OnTreatChange, so any worker tied to the old
            // treatment is cleared as well.
            if( TreatId == 0 )
            {
                UlTreat.SetAttribute( "selectedvalue", "0" );
                UlTreat.SetAttribute( "selectedstring", "" );
                SpanTreat.InnerText = Desc;

                OnTreatChange( );

                return;
            }
            // The previous id is read before it is overwritten. OnTreatChange then runs only when
            // the id actually changed: re-picking treatment 12 while 12 is stored does nothing
            // further.
            var OldId = System.Convert.ToInt32( UlTreat.GetAttribute( "selectedvalue" ) );
            UlTreat.SetAttribute( "selectedvalue", TreatId.ToString( ) );
            UlTreat.SetAttribute( "selectedstring", Desc );
            SpanTreat.InnerText = Desc;
            TreatsOpen = false;
            if( OldId != TreatId )
                OnTreatChange( );
        }

        /// <summary>
        /// After the worker is stored, conflicts are recomputed so the edit panel's headers and
        /// Update button reflect the new choice.
        /// </summary>
        public void OnWorkerSelected( String Id )
        {
            var WorkerId = Convert.ToInt32( DocElement( Id ).GetAttribute( "value" ) );
            SelectWorker( WorkerId, WorkerId == 0 ? Translate( "Select" ) : DocElement( Id ).InnerText );
            CellConflicts( );
        }

        /// <summary>
        /// Shows the worker span, hides the list and writes the id and display name to the list's
        /// selectedvalue and selectedstring attributes, which EditTiming and OnTreatChange read. It
        /// finishes by marking the worker list closed.
        /// </summary>
        protected void SelectWorker( Int32 WorkerId, String Name )
        {
            SpanWorker.Style = "display:block";
            UlWorker.Style = "display:none";
            if( WorkerId == 0 )
            {
                UlWorker.SetAttribute( "selectedvalue", "0" );
                UlWorker.SetAttribute( "selectedstring", "" );
                SpanWorker.InnerText = Name;
            }
            UlWorker.SetAttribute( "selectedvalue", WorkerId.ToString( ) );
            UlWorker.SetAttribute( "selectedstring", Name );
            SpanWorker.InnerText = Name;
            WorkersOpen = false;
        }

        /// <summary>
        /// Callback function, called when treatment has been chosen
        /// </summary>
        public virtual void OnTreatChange( )
        {
            // Returns when the edit panel is not present in the page, because there is nothing to
            // reconcile.
            if( UlTreat == null )
                return;

            // Both ids come from attributes that SelectTreat and SelectWorker maintain. An empty
            // or non-numeric attribute makes the conversion throw.
            var TherapistId = Convert.ToInt16( UlWorker.GetAttribute( "selectedvalue" ) );
            var TreatId = Convert.ToInt64( UlTreat.GetAttribute( "selectedvalue" ) );
            // With no worker or no treatment chosen, the worker selection is reset and its list
            // closed and emptied, so the next OnWorkerClick rebuilds it.
            if( TherapistId <= 0 || TreatId <= 0 )
            {
                UlWorker.InnerHtml = String.Empty;
                UlWorker.SetAttribute( "selectedvalue", "0" );
                UlWorker.SetAttribute( "selectedstring", "0" );
                SpanWorker.InnerText = Translate( "select" );
                WorkersOpen = false;
            }
            else if( TherapistId >= 0 && TreatId >= 0 && !_Board.Workers[TherapistId].Qualify( TreatId ) )
            {
                // Reached when both ids are set but the chosen worker does not qualify for the
                // chosen treatment. The worker is cleared the same way as in the branch above.
                UlWorker.InnerHtml = String.Empty;
                UlWorker.SetAttribute( "selectedvalue", "0" );
                UlWorker.SetAttribute( "selectedstring", "0" );
                SpanWorker.InnerText = Translate( "select" );
                WorkersOpen = false;
            }
            // Conflict marks are refreshed in both outcomes, including when nothing was cleared.
            CellConflicts( );
        }

        /// <summary>
        /// Grid version of a treatment change. It writes the new treatment straight into the board
        /// cell's activity instead of removing and re-adding the activity, as OnAttributeChange
        /// does.
        /// </summary>
        protected virtual void OnTreatChange( String Id )
        {
            var Splitted = Id.Split( ';' );
            var Ddl = DocElement( Id );
            // The chosen option is found through the control's selectedindex attribute, and its
            // value attribute is read as a 64-bit treatment id.
            var TreatId = Convert.ToInt64( Ddl.Children[Convert.ToInt16( Ddl.GetAttribute( "selectedindex" ) )].GetAttribute( "value" ) );
            var Row = Convert.ToInt16( Splitted[1] );
            var Col = Convert.ToInt16( Splitted[2] );
            // The therapist is reset to worker 0 together with the treatment, so a worker chosen
            // for the old treatment is never kept for the new one.
            _Board[Row, Col].Activity.Treat = new Treatment { TreatId = TreatId };
            _Board[Row, Col].Activity.Therapist = new Worker { WorkerId = 0 };
            // TimingsNo = -1 is set before every LoadBoard after a board change. LoadBoard then
            // computes the remaining quantity from the board again.
            _Board.TimingsNo = -1;
            LoadBoard( );
        }

        /// <summary>
        /// When a worker has been pressed, create a drop dwon list box with relevant workers
        /// </summary>
        public void OnWorkerClick( )
        {
            // Returns when the worker list is missing or already filled. A list that still has
            // items is not rebuilt until someone empties it, as OnTimeStartChange and
            // OnActivitySelected do.
            if( UlWorker == null || UlWorker.Children.Count > 0 )
                return;
            // EditTiming reads the whole edit panel and throws when the quantity is 0, which
            // aborts the click.
            var Activity = EditTiming( );
            var Type = _Board.ActivityTypes.Types[Activity.ActivityId].Type;
            // Activities other than type 17 need a treatment before a worker. If the treatment
            // list is open or nothing is chosen, the worker list is closed, the treatment list is
            // opened when it was closed, and an exception ends the handler.
            if( Type != 17 )            
            {
                if( TreatsOpen || UlTreat.GetAttribute( "selectedvalue" ) == "0" )
                {
                    SpanWorker.Style = "display:block";
                    UlWorker.Style = "display:none";
                    WorkersOpen = false;
                    if( !TreatsOpen )
                        OnEditTreat( );
                    // The thrown exception is only a way to stop here; no worker list is built
                    // while the treatment is unresolved.
                    throw new Exception( );
                }
                if( UlTreat.GetAttribute( "selectedvalue" ) == "0" )
                    throw new Exception( );
            }

            // Type 17 takes workers from the board's instructors. All other types ask the board
            // for therapists who can give the chosen treatment between the edited start and end.
            List<Worker> Workers = null;
            if( Type != 17 )
            {
                Int64 TreatId = Convert.ToInt64( UlTreat.GetAttribute( "selectedvalue" ) );
                Workers = _Board.Therapists( TreatId, Activity.Start, Activity.End );
            }
            else
            {
                Workers = _Board.Instructors;
            }
            // With no candidates the list stays empty, so the next click tries again.
            if( Workers.Count == 0 )
                return;
            UlWorker.InnerText = String.Empty;
            
            String Therapists = null;
            // Each item's label is the worker's name, plus the translated "unavailable" when the
            // worker is flagged as such, plus the worker's description when there is one. For
            // example, an unavailable worker with a description yields "Name unavailable Desc".
            for( int I = 0; I < Workers.Count; I++ )
            {
                Worker Therapist = Workers[I];
                var Name = Therapist.Name;
                if( Therapist.Unavailable )
                    Name += String.Format( " {0}", Translate( "unavailable" ) );
                if( !String.IsNullOrEmpty( Therapist.Desc ) )
                    Name += String.Format( " {0}", Therapist.Desc );
                // Disabled workers get a disabled attribute and no onclick, so clicking them never
                // reaches OnWorkerSelected. Enabled ones route through bt_Click as
                // "liWorkerSelected;I".
                String Disabled = Therapist.Enabled ? null : "disabled=\"disabled\"";
                var onClick = String.IsNullOrEmpty( Disabled ) ? "onclick=\"window.external.bt_Click(this.id)\"" : null;
                Therapists += String.Format(
                    "<li id=\"liWorkerSelected;{0}\" {1} value=\"{2}\" {3} style=\"cursor:pointer\">{4}</li>",
                    I, onClick, Therapist.WorkerId, Disabled, Name );
            } // for
            UlWorker.InnerHtml = Therapists;
        }

        /// <summary>
        /// Grid version of the worker drop-down, filled on first open and guarded by "loaded". It
        /// needs the row's activity, treatment and gender controls to decide which workers to
        /// offer.
        /// </summary>
        public virtual void OnWorkerClick( String Id )
        {
            var Ul = DocElement( Id );
            if( Ul.GetAttribute( "loaded" ) == "true" )
                return;
            var Splitted = Id.Split( ';' );
            var DdlActivity = DocElement( String.Format( "ddlActivity;{0};{1}", Splitted[1], Splitted[2] ) );
            // The activity id comes from the sibling ddlActivity control at the same row and
            // column, using its selectedindex to pick the option.
            Int16 ActivityId = Convert.ToInt16( DdlActivity.Children[Convert.ToInt16( DdlActivity.GetAttribute( "selectedindex" ) )].GetAttribute( "value" ) );
            var Type = _Board.ActivityTypes.Types[ActivityId].Type;

            // For types other than 17, a missing treatment control, a bad index or a 0 value is
            // swallowed. TreatId then stays 0 and the board is asked for therapists for treatment
            // 0.
            Int64 TreatId = 0;
            if( Type != 17 )
            {
                try
                {
                    var DdlTreat = DocElement( String.Format( "ddlTreat;{0};{1}", Splitted[1], Splitted[2] ) );
                    TreatId = Convert.ToInt32( DdlTreat.Children[Convert.ToInt16( DdlTreat.GetAttribute( "selectedindex" ) )].GetAttribute( "value" ) );
                    if( TreatId == 0 )
                        throw new Exception( );
                }
                catch
                {
                }
            }

            // The control is marked loaded before the candidate query, so it is not rebuilt even
            // if the query returns nobody.
            Ul.SetAttribute( "loaded", "true" );
            string SelectedValue = "0";
            // The value currently selected is kept so the same worker can be re-selected; any
            // failure leaves "0", which matches only the leading "select" option.
            try
            {
                var Index = Ul.GetAttribute( "selectedindex" );
                SelectedValue = Ul.Children[Convert.ToInt16( Index )].GetAttribute( "value" );
            }
            catch
            {
            }
            // Gender comes from the row's gender drop-down when it exists, and is 0 when it is
            // absent or unreadable. It narrows the therapists the board returns.
            Byte Gender = 0;
            try
            {
                var DdlGender = DocElement( String.Format( "ddlGender;{0};{1}", Splitted[1], Splitted[2] ) );
                Gender = Convert.ToByte( DdlGender.Children[Convert.ToInt16( DdlGender.GetAttribute( "selectedindex" ) )].GetAttribute( "value" ) );
            }
            catch
            {
            }
            Ul.InnerText = String.Empty;
            
            // Therapists are looked up by treatment, the row's start and end times, its grid
            // position and gender; type 17 again uses the instructor list.
            List<Worker> Workers = null;
            if( Type != 17 )
            {
                Workers = _Board.Therapists( TreatId, TimeStart( Id ), TimeEnd( Id ), Convert.ToInt16( Splitted[1] ), Convert.ToInt16( Splitted[2] ), Gender );
            }
            else
            {
                Workers = _Board.Instructors;
            }
            if( Workers.Count == 0 )
                return;
            // "select" with value 0 is added first and marked selected. A matching worker further
            // down is also marked selected, and the browser applies the marking that comes last.
            AddSelected( Ul, "0", Translate( "select" ) );
            // A single disabled separator with value -1 is inserted before the first worker who is
            // unavailable, out of stock or busy. Later such workers follow without another
            // separator, so its place depends on the order the board returns.
            bool bSeparatorAdded = false;
            for( int I = 0; I < Workers.Count; I++ )
            {
                Worker Therapist = Workers[I];
                if( Therapist.Unavailable )
                {
                    if( !bSeparatorAdded )
                    {
                        AddDisabled( Ul, "-1", "──────────" );
                        bSeparatorAdded = true;
                    }
                    // Unavailable workers are shown disabled with a fixed label in parentheses, or
                    // with their own description when they have one.
                    if( String.IsNullOrEmpty( Therapist.Desc ) )
                        AddDisabled( Ul, Therapist.WorkerId.ToString( ), String.Format( "{0} ({1})", Therapist.Name, "לא עובד" ) );
                    else
                        AddDisabled( Ul, Therapist.WorkerId.ToString( ), String.Format( "{0} ({1})", Therapist.Name, Therapist.Desc ) );
                }
                else if( Therapist.OutOfStock )
                {
                    if( !bSeparatorAdded )
                    {
                        AddDisabled( Ul, "-1", "──────────" );
                        bSeparatorAdded = true;
                    }
                    String Name = Therapist.Name;
                    // Out-of-stock workers get the fixed label only when their Gender is above 0;
                    // otherwise just the name is shown, still disabled.
                    if( Therapist.Gender > 0 )
                        Name = String.Format( "{0} ({1})", Name, "מגבלת כמות" );
                    AddDisabled( Ul, Therapist.WorkerId.ToString( ), Name );
                }
                else if( !Therapist.Enabled )
                {
                    if( !bSeparatorAdded )
                    {
                        AddDisabled( Ul, "-1", "──────────" );
                        bSeparatorAdded = true;
                    }
                    AddDisabled( Ul, Therapist.WorkerId.ToString( ), String.Format( "{0} ({1})", Therapist.Name, "עסוק" ) );
                }
                else if( SelectedValue == Therapist.WorkerId.ToString( ) )
                    AddSelected( Ul, Therapist.WorkerId.ToString( ), Therapist.Name );
                else
                    AddOption( Ul, Therapist.WorkerId.ToString( ), Therapist.Name );
            } // for
        }

        /// <summary>
        /// Grid version of the gender drop-down. Before the options are listed, it takes the cell's
        /// activity off the board and puts it back, so the board reflects the current values.
        /// </summary>
        public virtual void OnGenderClick( String Id )
        {
            var Ul = DocElement( Id );
            if( Ul.GetAttribute( "loaded" ) == "true" )
                return;
            Ul.SetAttribute( "loaded", "true" );
            String SelectedValue = "0";
            try
            {
                var Index = Ul.GetAttribute( "selectedindex" );
                SelectedValue = Ul.Children[Convert.ToInt16( Index )].GetAttribute( "value" );
            }
            catch
            {
            }
            Ul.InnerHtml = String.Empty;
            var Coords = RowCol( Id );
            Int32 Row = Convert.ToInt32( Coords.Item1 );
            Int32 Col = Convert.ToInt32( Coords.Item2 );
            var Cell = _Board[Row, Col];
            // user did not choose all required information, and now clicked "next"
            if( !Cell.Filled )
                TryMoveNext( null );
            // Only type 7 cells have a gender choice; for other types the control is left empty
            // after the early return.
            if( Cell.Type != 7 ) // editing not a treatment cell?
                return;
            // A field-by-field copy is taken before removal. Therapist and Treat are object
            // references, so the copy shares them with the original activity.
            Activity Activity = new Activity {
            ActivityId = Cell.Activity.ActivityId,
                AddsLineId = Cell.Activity.AddsLineId,
                AltCol = Cell.Activity.AltCol,
                AltRow = Cell.Activity.AltRow,
                Col = Cell.Activity.Col,
                Desc = Cell.Activity.Desc,
                End = Cell.Activity.End,
                Guest = Cell.Activity.Guest,
                Interval = Cell.Activity.Interval,
                Link = Cell.Activity.Link,
                Mine = Cell.Activity.Mine,
                Qty = Cell.Activity.Qty,
                Remark = Cell.Activity.Remark,
                Row = Cell.Activity.Row,
                Start = Cell.Activity.Start,
                Therapist = Cell.Activity.Therapist,
                Treat = Cell.Activity.Treat,
                GenderId = Cell.Activity.GenderId,
                Gender = Cell.Activity.Gender
            };
            // A linked group is removed as a whole, and Remove returns how many timings it held. A
            // single cell is removed on its own with a quantity of 1.
            if( Activity.Link > 0 )
            {
                Activity.Qty = _Board.Remove( Activity.Link );
            }
            else
            {
                Board.Remove( Activity.Row, Activity.Col ); // activity cell
                Activity.Qty = 1;
            }
            _Board.TimingsNo = -1;

            // Gender availability is read while the activity is off the board. AddMulti then
            // re-adds it with the same fields and the quantity just found.
            var Genders = _Board.Genders(TimeStart(Id), TimeEnd(Id)  );
            // The duration passed to AddMulti is End minus Start in minutes; for example, 10:00 to
            // 10:45 re-adds a 45-minute activity.
            _Board.AddMulti(Activity.Row, Activity.Col, Activity.Qty, Activity.Treat == null ? 0 : 
                Activity.Treat.TreatId, ( Activity.End - Activity.Start ).TotalMinutes, 
                (Int16)(Activity.Therapist == null ? 0 : Activity.Therapist.WorkerId), Activity.Guest,
                    Activity.Remark, Activity.GenderId, Activity.Gender, Activity.ActivityId );
            Ul.InnerText = String.Empty;
            AddSelected( Ul, "0", Translate("select") );
            // Index 0 of Genders maps to value "1" (translated male) and index 1 to value "2"
            // (translated female). A gender the board marks as not enabled is listed but disabled.
            if (!Genders[0].Enable)
                AddDisabled( Ul, "1", Translate("male") );
            else if ( SelectedValue == "1" )
                AddSelected( Ul, "1", Translate( "male" ) );
            else
                AddOption( Ul, "1", Translate( "male" ) );
            if (!Genders[1].Enable)
                AddDisabled( Ul, "2", Translate("female") );
            else if ( SelectedValue == "2" )
                AddSelected( Ul, "2", Translate( "female" ) );
            else
                AddOption( Ul, "2", Translate( "female" ) );
        }
        
        /// <summary>
        /// Convert grid indexers encoded in a string to a tuple of values (<c>Row</c>,<c>Col</c>)
        /// </summary>
        /// <param name="Id">String encoding index information</param>
        /// <returns><see cref="System.Tuple"/> of (<c>Row</c>,<c>Col</c>)</returns>
        protected Tuple<String,String> RowCol( String Id )
        {
            // Ids have the form "prefix;row;col[;...]", so "ddlTreat;4;7" gives ("4","7"). An id
            // with fewer than three parts throws IndexOutOfRangeException.
            var Splitted = Id.Split( ';' );
            return new Tuple<String, String>( Splitted[1], Splitted[2] );
        }

        /// <summary>
        /// Same parsing, with the link id as a third item: "bla;4;7;123" gives ("4","7","123").
        /// </summary>
        protected Tuple<String,String,String> RowColLink( String Id )
        {
            var Splitted = Id.Split( ';' );
            return new Tuple<String, String, String>( Splitted[1], Splitted[2], Splitted[3] );
        }

        /// <summary>
        /// When user chooses to add a new timing, it will first hit <code>DdlTimeEnd</code> on <code>mouseout</code>, 
        /// hence, it is used to populate timing length available
        /// </summary>
        public void OnTimeEndClick( )
        {
            // Edit-panel version; does nothing when the page has no ddlTimeEnd.
            if( DdlTimeEnd == null )
                return;
            // PopEdit leaves at most one option in this control, so more than one means it has
            // already been filled.
            if( DdlTimeEnd.Children.Count > 1 )
                return;
            var TimeStart = this.TimingStart;
            // The option matching the board's own duration for the edited start is marked
            // selected; the comparison uses its "HH:mm" text.
            string SelectedValue = _Board.Duration( TimeStart ).HhMm;
            // Offered lengths run from the edited start up to the board's TimeEnd. Each option's
            // value is "HH:mm|minutes", for example "10:30|30". TimingEnd parses the part before
            // '|' and other readers parse the minutes after it.
            var Durations = _Board.Durations( TimeStart, 0, _Board.TimeEnd );
            DdlTimeEnd.InnerHtml = String.Empty;
            foreach( Duration Duration in Durations )
            {
                if( Duration.HhMm == SelectedValue )
                    AddSelected( DdlTimeEnd, String.Format( "{0}|{1}", Duration.HhMm, Duration.Value ), Duration.Desc );
                else
                    AddOption( DdlTimeEnd, String.Format( "{0}|{1}", Duration.HhMm, Duration.Value ), Duration.Desc );
            }
            // Conflict marks are refreshed after the list is rebuilt, because the selected length
            // may have changed the end time.
            CellConflicts( );
        }

        /// <summary>
        /// Grid version of the end-time list, filled on first open. The currently stored end time
        /// of the row is re-selected.
        /// </summary>
        public void OnTimeEndClick( String Id )
        {
            // remember the caller has no "id" (hence no "postback")
            var CmbEnd = DocElement( Id );
            if( CmbEnd.GetAttribute( "loaded" ) == "true" )
                return;
            CmbEnd.SetAttribute( "loaded", "true" );
            DateTime TimeStart = this.TimeStart( Id );
            DateTime End = this.TimeEnd( Id );
            // The current end is formatted as "HH:mm" because options are matched on their HhMm
            // text, not on their minute counts.
            string SelectedValue = End.ToString( "HH:mm" );
            var Durations = _Board.Durations( TimeStart, 0, _Board.TimeEnd );
            CmbEnd.InnerHtml = String.Empty;
            foreach( Duration Duration in Durations )
            {
                if( Duration.HhMm == SelectedValue )
                    AddSelected( CmbEnd, String.Format( "{0}|{1}", Duration.HhMm, Duration.Value ), Duration.Desc );
                else
                    AddOption( CmbEnd, String.Format( "{0}|{1}", Duration.HhMm, Duration.Value ), Duration.Desc );
            }
        }

        /// <summary>
        /// The id carries two positions: parts 1 and 2 address a grid cell, part 5 is a date in
        /// ddMMyyyy form, and parts 6 and 7 are a second row and column.
        /// </summary>
        public virtual void OnDeleteClick( String Id )
        {
            // extract grid coordinates from Id
            var Splitted = Id.Split( ';' );
            Int16 CoordRow = Convert.ToInt16( Splitted[1] );
            Int16 CoordCol = Convert.ToInt16( Splitted[2] );
            // The first step removes from the displayed grid: the whole linked group when there is
            // one, otherwise the single cell. Any failure, such as a position not on this board,
            // is swallowed so the date-based removal below still runs.
            try
            {
                var Cell = _Board[CoordRow, CoordCol];
                if( Cell.Activity.Link > 0 )
                    _Board.Remove( Cell.Activity.Link );
                else
                    _Board.Remove( CoordRow, CoordCol );
                _Board.TimingsNo = -1;
                LoadBoard( );
            }
            catch
            {
            }
            // convert grid date to a proper date
            var Date = DateTime.ParseExact( Splitted[5], "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None );
            CoordRow = Convert.ToInt16( Splitted[6] );
            CoordCol = Convert.ToInt16( Splitted[7] );
            // The second step removes the entries for the parsed date and position. Only when
            // Remove reports a change are the remaining count and the list redrawn; the grid is
            // not redrawn here.
            if( _Board.Remove( Date, CoordRow, CoordCol ) ) //remove entries relevant for date
            {
                _Board.TimingsNo = -1;
                ExtraLeft = String.Format( String.Format( "{0}", this.Translate( 1971 ) ), _Board.Qty - _Board.TimingsNo );
                List = ListHtml;
            }
        }

        /// <summary>
        /// See to it user entered all information required
        /// </summary>
        /// <param name="Ddls">List of drop downs to verify</param>
        protected void TryMoveNext( List<HtmlElement> Ddls )
        {
            // @Editing, we may be adding
            if( !_Board.Inbetween )
                throw new Exception( );
            // no more (editing) cells to fill
            if( ( _Board.Qty - _Board.TimingsNo ) <= 0 )
                throw new Exception( );
            // Besides the board checks above, which throw when the board is not in between or
            // nothing is left to place, each element in Ddls whose value is "0" throws. A null or
            // empty list skips that loop, so only the board checks apply.
            if( Ddls == null )
                return;
            foreach( HtmlElement Ddl in Ddls )
            {
                if( Ddl.GetAttribute( "value" ) == "0" )
                    throw new Exception( );
            }
        }

        /// <summary>
        /// Each element property looks its element up by id on every access and returns null when
        /// the page lacks it. Nothing is cached, so a property stays valid after LoadBoard replaces
        /// the markup.
        /// </summary>
        protected HtmlElement SpanActivityHdr
        {
            get { return DocElement( "SpnActivityHdr" ); }
        }

        protected HtmlElement SpanDateHdr
        {
            get { return DocElement( "SpnDateHdr" ); }
        }

        protected HtmlElement SpanTimeStartHdr
        {
            get { return DocElement( "SpnTimeStartHdr" ); }
        }

        protected HtmlElement SpanTimeEndHdr
        {
            get { return DocElement( "SpnTimeEndHdr" ); }
        }

        HtmlElement SpanQtyHdr
        {
            get { return DocElement( "SpnQtyHdr" ); }
        }

        protected HtmlElement SpanTreatHdr
        {
            get { return DocElement( "SpnTreatHdr" ); }
        }

        protected HtmlElement SpanAttendantHdr
        {
            get { return DocElement( "SpnAttendantHdr" ); }
        }

        protected HtmlElement DivEditActivity
        {
            get { return DocElement( "divEditActivity" ); }
        }

        protected HtmlElement DivTreat
        {
            get { return DocElement( "divTreat" ); }
        }

        protected HtmlElement UlTreat
        {
            get { return DocElement( "ulTreat" ); }
        }

        protected HtmlElement UlActivity
        {
            get { return DocElement( "ulActivity" ); }
        }

        protected HtmlElement BtnEditTreat
        {
            get { return DocElement( "btEditTreat" ); }
        }

        protected HtmlElement SpanTreat
        {
            get { return DocElement( "spnTreat" ); }
        }

        HtmlElement DdlQuantity
        {
            get { return DocElement( "ddlQuantity" ); }
        }

        protected HtmlElement DdlTimeStart
        {
            get { return DocElement( "ddlTimeStart" ); }
        }

        HtmlElement RecurrenceArea_Header1
        {
            get { return DocElement( "RecurrenceArea_Header1" ); }
        }

        HtmlElement RecurrenceArea_Header2
        {
            get { return DocElement( "RecurrenceArea_Header2" ); }
        }

        HtmlElement GroupSchedArea_Header1
        {
            get { return DocElement( "GroupSchedArea_Header1" ); }
        }

        HtmlElement GroupSchedArea_Header2
        {
            get { return DocElement( "GroupSchedArea_Header2" ); }
        }

        protected HtmlElement UlWorker
        {
            get { return DocElement( "ulWorker" ); }
        }

        protected HtmlElement BtnEditWorker
        {
            get { return DocElement( "BtEditWorker" ); }
        }

        HtmlElement BtnEditActivity
        {
            get { return DocElement( "btEditActivity" ); }
        }

        protected HtmlElement BtnEditUpdate
        {
            get { return DocElement( "btEditUpdate" ); }
        }

        protected HtmlElement DdlTimeEnd
        {
            get { return DocElement( "ddlTimeEnd" ); }
        }

        protected HtmlElement SpanViewBy
        {
            get { return DocElement( "lblBy" ); }
        }

        protected HtmlElement SpanActivity
        {
            get { return DocElement( "spnActivity" ); }
        }

        protected HtmlElement SpanDate
        {
            get { return DocElement( "spnDate" ); }
        }

        HtmlElement BtEditWorker
        {
            get { return DocElement( "btEditWorker" ); }
        }

        protected HtmlElement TxtGuest
        {
            get { return DocElement( "txtGuest" ); }
        }

        protected HtmlElement TxtRemark
        {
            get { return DocElement( "txtRemark" ); }
        }

        HtmlElement ExtraDescElement
        {
            get { return DocElement( "ExtraDesc" ); }
        }

        HtmlElement ExtraLeftElement
        {
            get { return DocElement( "ExtraLeft" ); }
        }

        HtmlElement DivBoard
        {
            get { return DocElement( "Board" ); }
        }

        /// <summary>
        /// Write-only: sets the markup of the "Board" div. LoadBoard assigns it on every render.
        /// </summary>
        protected String BoardDiv
        {
            set { DivBoard.InnerHtml = value; }
        }

        HtmlElement DivList
        {
            get { return DocElement( "List" ); }
        }

        /// <summary>
        /// Write-only: sets the markup of the "List" div, assigned from ListHtml on each render and
        /// after a date-based delete.
        /// </summary>
        protected String List
        {
            set {
                DivList.InnerHtml = value;
            }
        }

        String ExtraDesc
        {
            set { ExtraDescElement.InnerHtml = value; }
        }

        protected String ExtraLeft
        {
            set { ExtraLeftElement.InnerHtml = value; }
        }

        /// <summary>
        /// Commits the edit panel. PopEdit has already taken the original activity off the board,
        /// so adding the edited timing replaces it.
        /// </summary>
        public virtual void OnOkClick( )
        {
            // EditTiming throws when the quantity is 0, so nothing is added in that case.
            var Timing = EditTiming( );
            long Ticks = 0;
            // Ticks starts at 0 and takes the board's Ticks only when more than one timing is
            // being added.
            if( Timing.Qty > 1 && Ticks == 0 )
                Ticks = _Board.Ticks;
            _Board.AddSingle( Timing, true, Ticks );
            // A timing on the board's own day only needs a redraw. Any other day makes Move build
            // a board for that date.
            if( Timing.Start.Date == _Board.TimeStart.Date )
            {
                _Board.TimingsNo = -1;
                LoadBoard( );
                return;
            }
            Move( Timing.Start.Date );
        }

        /// <summary>
        /// Populate a drop down list box with a single option of the given description
        /// </summary>
        /// <param name="Ddl">DOM element of the drop down</param>
        /// <param name="Desc">Description as appears</param>
        protected void DepleteDdl( HtmlElement Ddl, String Desc )
        {
            // Empties a drop-down and leaves one option with value 0 and the given text. PopEdit
            // uses this as a placeholder that the lazy fillers later recognize.
            Ddl.InnerHtml = String.Empty;
            var Option = _Parent.WebBrowser.Document.CreateElement( "OPTION" );
            Option.SetAttribute( "value", "0" );
            Option.InnerText = Desc;
            Ddl.AppendChild( Option );
        }

        /// <summary>
        /// When user changes treatment duration, check the cell for conflicts
        /// </summary>
        public virtual void OnTimeEndChange( )
        {
            // Changing the length only needs the conflict marks recomputed, because EditTiming
            // reads the new end from the control.
            CellConflicts( );
        }

        /// <summary>
        /// Moves the end so the activity keeps its length after the start changes. The minutes
        /// after '|' are added to the new start. For example, a new start of 09:00 and an end
        /// option "09:45|45" give an end of 09:45 and a single option for 45 minutes.
        /// </summary>
        public void OnTimeStartChange( )
        {
            var MinsToAdd = Convert.ToDouble( DdlTimeEnd.GetAttribute( "value" ).Split( '|' )[1] );
            DateTime StartOrg = this.TimingStart;
            DateTime Start = this.TimingStart.AddMinutes( MinsToAdd );
            // The variable named Start actually holds the new end; the length passed along is that
            // end minus the edited start.
            var Duration = DailySpaBoard.Duration( Start, Start - StartOrg );
            DdlTimeEnd.InnerHtml = String.Empty;
            AddOption( DdlTimeEnd, String.Format( "{0}|{1}", Duration.HhMm, Duration.Value ), Duration.Desc );
            // The current worker is written back and the list emptied. OnWorkerClick returns early
            // while the list still has items, so emptying it makes the next open rebuild it for
            // the new time.
            SelectWorker( Convert.ToInt32( UlWorker.GetAttribute( "selectedvalue" ) ), UlWorker.GetAttribute( "selectedstring" ) );
            UlWorker.InnerHtml = String.Empty;
            CellConflicts( );
        }

        /// <summary>
        /// The day shown by the current board, without time.
        /// </summary>
        public DateTime Date
        {
            get { return _Board.TimeStart.Date; }
        }

        /// <summary>
        /// Exposes the board's own SpaTimings list, not a copy, so changes to it made by callers
        /// reach the board.
        /// </summary>
        public List<Activity> Timings
        {
            get { return _Board.SpaTimings; }
        }

        /// <summary>
        /// Append native information to existing one from Xml database (where timings are entered during execution of the form)
        /// </summary>
        public String TimingsAsString
        {
            // Passes through the board's string form of its timings.
            get
            {
                return _Board.TimingsAsString;
            }
        }

        /// <summary>
        /// Passes through the board's timings as a ClstActivities collection.
        /// </summary>
        public ClstActivities TimingsAsActivities
        {
            get
            {
                return _Board.TimingsAsActivities;
            }
        }

        /// <summary>
        /// List rows have ids "trSession;ddMMyyyy"; the date part is parsed with the invariant
        /// culture, and a malformed date throws FormatException.
        /// </summary>
        public void OnListRowClick( String Id )
        {
            var Raw = Id.Split( ';' )[1];
            var Date = DateTime.ParseExact( Raw, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None );
            ClickList( Date );
        }

        void ClickList( DateTime Date )
        {
            // Clicking a row of the day already shown does nothing; any other day loads a board
            // for that date through Move, within the board's limits.
            if( Date != _Board.TimeStart.Date )
            {
                Move( Date );
                return;
            }
        }

        /// <summary>
        /// Date input of the group scheduling area. bt_Click fills it when that area opens, and
        /// Move and closing the area clear it.
        /// </summary>
        protected HtmlElement GroupSchedDate
        {
            get { return DocElement( "tbGroupSched_dtDate" ); }
        }

        /// <summary>
        /// Edit-panel quantity list. It offers 1 to N, where N is the group's current size plus the
        /// further quantities the board allows at this cell before the end time.
        /// </summary>
        public void OnQuantityClick( )
        {
            // rowcol was written by PopEdit as "bla;row;col;link", so the third item is the group
            // link id.
            var SplittedId = RowColLink( DdlQuantity.GetAttribute( "rowcol" ) );
            Int16 Row = Convert.ToInt16( SplittedId.Item1 );
            Int16 Col = Convert.ToInt16( SplittedId.Item2 );
            // More than one option means the list was already filled; PopEdit leaves exactly one.
            if( DdlQuantity.Children.Count > 1 )
                return;
            // @Editing, we may be adding
            if( !_Board.Inbetween )
                throw new Exception( );

            var Cell = _Board[Row, Col];
            DateTime End;
            // For a filled cell, the limit is computed against the activity's stored end. For an
            // empty cell, the end is the cell time plus the minutes of the chosen length, and a
            // length of 0 stops here.
            if( Cell.Filled )
            {
                // the quantities are determined wrt activity end
                End = Cell.Activity.End;
            }
            else
            {
                var MinsToAdd = Convert.ToDouble( DdlTimeEnd.GetAttribute( "value" ).Split( '|' )[1] );
                if( MinsToAdd == 0 )
                    return;
                End = Cell.Time.AddMinutes( MinsToAdd );
            }
            // Example: GroupQty returns 2 and Quantities yields 3 entries, so the list offers 1 to
            // 5.
            var TimingsQty = _Board.GroupQty( Convert.ToInt64( SplittedId.Item3 ) );
            TimingsQty += (Int16)_Board.Quantities( Row, Col, End ).Count;
            // The earlier value is kept so the same number stays selected after the options are
            // replaced.
            String SelectedValue = DdlQuantity.GetAttribute( "value" );
            DdlQuantity.InnerHtml = String.Empty;
            for( Int16 I = 0; I < TimingsQty; I++ )
            {
                if( SelectedValue == ( I + 1 ).ToString( ) )
                    AddSelected( DdlQuantity, ( I + 1 ).ToString( ), ( I + 1 ).ToString( ) );
                else
                    AddOption( DdlQuantity, ( I + 1 ).ToString( ), ( I + 1 ).ToString( ) );
            }
        }
        
        /// <summary>
        /// Grid version of the quantity list, filled on first open. The in-between check runs after
        /// the control is already marked loaded, so a throw leaves it marked loaded and unfilled.
        /// </summary>
        public void OnQuantityClick( String Id )
        {
            // remember the caller has no "id" (hence no "postback")
            var Ddl = DocElement( Id );
            if( Ddl.GetAttribute( "loaded" ) == "true" )
                return;
            Ddl.SetAttribute( "loaded", "true" );
            // @Editing, we may be adding
            if( !_Board.Inbetween )
                throw new Exception( );
            var SplittedId = RowCol( Id );
            Int16 Row = Convert.ToInt16( SplittedId.Item1 );
            Int16 Col = Convert.ToInt16( SplittedId.Item2 );
            var Cell = _Board[Row, Col];
            // user may decide to go back and edit some cell preceding another bonded with previous one
            if( Cell.Type == 7 )
                return;
            DateTime End;
            if( Cell.Filled )
            {
                // the quantities are determined wrt activity end
                End = Cell.Activity.End;
            }
            else
            {
                // the cell time has been determined
                var MinsToAdd = Convert.ToDouble( DocElement( String.Format( "ddlTimeEnd;{0};{1}", SplittedId.Item1, SplittedId.Item2 ) ).GetAttribute( "value" ).Split( '|' )[1] );
                if( MinsToAdd == 0 )
                    return;
                End = Cell.Time.AddMinutes( MinsToAdd );
            }
            // Same count as the panel version: the group's size from the cell's link plus the
            // quantities the board allows up to the end.
            var TimingsQty = _Board.GroupQty( Cell.Activity.Link );
            TimingsQty += (Int16)_Board.Quantities( Row, Col, End ).Count;
            //The max number of the activity must be limited
            var maxqty = _Board.ActivityTypes.Types[Board[Row, Col].BoardId].Qty;
            // The count is capped by the Qty of the activity type at the cell's BoardId. For
            // example, 5 computed with a maximum of 3 offers 1 to 3.
            if (TimingsQty > maxqty)
                TimingsQty = maxqty;

            String SelectedValue = Ddl.GetAttribute( "value" );
            Ddl.InnerHtml = String.Empty;
            for( Int16 I = 0; I < TimingsQty; I++ )
            {
                if( SelectedValue == ( I + 1 ).ToString( ) )
                    AddSelected( Ddl, ( I + 1 ).ToString( ), ( I + 1 ).ToString( ) );
                else
                    AddOption( Ddl, ( I + 1 ).ToString( ), ( I + 1 ).ToString( ) );
            }
        }

        /// <summary>
        /// Creates an OPTION through the hosted document, sets its value and text, appends it and
        /// returns it so callers can add attributes.
        /// </summary>
        protected HtmlElement AddOption( HtmlElement Ddl, string Value, string Desc )
        {
            var Option = _Parent.WebBrowser.Document.CreateElement( "OPTION" );
            Option.SetAttribute( "value", Value );
            Option.InnerText = Desc;
            Ddl.AppendChild( Option );
            return Option;
        }

        /// <summary>
        /// Adds an option marked selected; when several options are marked, the browser uses the
        /// last one.
        /// </summary>
        protected void AddSelected( HtmlElement Ddl, string Value, string Desc )
        {
            AddOption( Ddl, Value, Desc ).SetAttribute( "selected", "selected" );
        }

        /// <summary>
        /// Adds an option the user cannot pick, used for separators and for workers who cannot be
        /// booked.
        /// </summary>
        protected void AddDisabled( HtmlElement Ddl, string Value, string Desc )
        {
            AddOption( Ddl, Value, Desc ).SetAttribute( "disabled", "disabled" );
        }

        /// <summary>
        /// Handles a click on a grid cell. Filled cells that are not clickable are ignored, and
        /// filled clickable cells fall through without any action in this class.
        /// </summary>
        public virtual void OnCellClick( String Id )
        {
            // extract grid coordinates from Id
            var Coords = RowCol( Id );
            Int16 Row = Convert.ToInt16( Coords.Item1 );
            Int16 Col = Convert.ToInt16( Coords.Item2 );
            var Cell = _Board[Row, Col];
            if( Cell.Filled && !Cell.Clickable ) // activity cell, clicked on?
                return;
            if( !Cell.Filled ) // user asked to add, rather than edit?
            {
                // Adding to an empty cell first requires the board to be in between with quantity
                // left; otherwise TryMoveNext throws and nothing is added.
                TryMoveNext( null );
                long Ticks = 0;
                // Only type 7 cells take the board's Ticks value; all others pass 0.
                if( Cell.Type == 7 )
                {
                    Ticks = _Board.Ticks;
                }
                // AddMulti is called with zero quantity, treatment, length and worker, empty guest
                // and remark, and gender 0. The board is redrawn only when AddMulti reports
                // success.
                if ( _Board.AddMulti( Row, Col, 0, 0, 0, 0, null, null, 0, String.Empty, Ticks ) )
                {
                    _Board.TimingsNo = -1;
                    LoadBoard( );
                    return;
                }
            }
        }

        /// <summary>
        /// Dispatch a click within the page according to the prefix of the clicked element id
        /// </summary>
        /// <param name="Id">Id of the clicked element, optionally followed by encoded grid position</param>
        public virtual void bt_Click( String Id )
        {
            // Dispatches on the text before the first ';'. Ids from the page may carry row, column
            // and other data after it, which the target handler parses. Unknown prefixes are
            // ignored.
            var s = Id.Split(';')[0];
            switch (s)
            {
                // Toggles the calendar buttons by swapping "none" and "block" in their inline
                // style; a missing style is treated as hidden and becomes "display:block".
                case "GDate":
                    if( CalButtons.Style == null || CalButtons.Style.Contains("none") )
                        CalButtons.Style = CalButtons.Style == null ? "display:block" : CalButtons.Style.Replace( "none", "block" );
                    else
                        CalButtons.Style = CalButtons.Style.Replace( "block", "none" );
                    break;
                // Prev and Next move one day from the board's StartDay. Move ignores dates outside
                // the board's limits, so the buttons stop at the ends of the allowed range.
                case "Prev":
                    DateTime StartDay = _Board.StartDay;
                    Move(StartDay.AddDays( -1 ) );
                    break;
                case "Next":
                    StartDay = _Board.StartDay;
                    Move(StartDay.AddDays( 1 ) );
                    break;
                // Opens the calendar dialog; cancelling returns null, and then nothing moves.
                case "MoveToDate":
                    var Date = SelectedDate;
                    if( !Date.HasValue )
                        break;
                    Move( Date.Value );
                    break;
                case "btToday":
                    Move( DateTime.Now );
                    break;
                // Toggles the group scheduling area. Opening defaults its date to the board's day
                // when empty, and fills sessions and rooms only when the start list has no markup.
                case "btShow_GroupSched":
                    if( OpenGroupSchedule )
                    {
                        OpenGroupSchedule = false;
                    }
                    else
                    {
                        OpenGroupSchedule = true;
                        if( String.IsNullOrEmpty( GroupSchedDate.GetAttribute( "value" ) ) )
                            GroupSchedDate.SetAttribute ("value", _Board.StartDay.Date.ToShortDateString( ) );
                        // Closing the area sets GroupSchedTimeStart's markup to null, so each
                        // reopening refills the sessions and rooms instead of appending
                        // duplicates.
                        if( GroupSchedTimeStart.InnerHtml == null )
                        {
                            foreach( Duration Session in _Board.Sessions )
                            {
                                HtmlElement Option = _Parent.WebBrowser.Document.CreateElement("OPTION");
                                Option.SetAttribute("value", Session.Value.ToString( ) );
                                Option.InnerText = Session.Desc;
                                GroupSchedTimeStart.AppendChild( Option );
                            }
                            // Each room checkbox gets id "TblRooms_bRoom;N", numbered from 0
                            // without gaps, and carries the activity id as value and the
                            // department as deptid. LoadGroupSchedTreats and OnAutoScheduleClick
                            // scan these ids until the first missing one.
                            String Rooms = null;
                            for( var ActvtyType = 0; ActvtyType < _Board.ActivityTypes.Types.Count; ActvtyType++ )
                            {
                                ActivityType T = _Board.ActivityTypes.Types.ElementAt(ActvtyType).Value;
                                Rooms += String.Format( "<tr><td width=\"20\"><input id=\"TblRooms_bRoom;{0}\" type=\"checkbox\" checked value=\"{1}\" onclick=\"window.external.OnGroupActivityClick(this.id)\" deptid=\"{2}\"/></td><td>{3}</td></tr>", ActvtyType, T.ActivityId, T.DeptId, T.Desc );
                            }
                            GroupSchedTblRooms.InnerHtml = String.Format( "<table cellpadding=\"0\" cellspacing=\"0\">{0}</table>", Rooms );
                            LoadGroupSchedTreats( );
                        }
                    }
                    break;
                // Writes a date picked from the calendar into the group scheduling date field, as
                // a short date string in the current culture.
                case "SelectDate":
                    var SelectDate = SelectedDate;
                    if( !SelectDate.HasValue )
                        break;
                    GroupSchedDate.SetAttribute( "value", SelectDate.Value.ToShortDateString( ) );
                    break;
                // Only shows or hides the recurrence area; OnRecurrenceClick does the work.
                case "btShow_Recurrence":
                    if( OpenRecurrence )
                    {
                        OpenRecurrence = false;
                    }
                    else
                    {
                        OpenRecurrence = true;
                    }
                    break;
                case "trSession":
                    OnListRowClick( Id );
                    break;
                case "ddlQty":
                    OnQuantityClick( Id );
                    break;
                case "ddlTimeEnd":
                    OnTimeEndClick( Id );
                    break;
                case "liTreat":
                    OnTreatClick( );
                    break;
                case "imgEditOk":
                    OnOkClick( );
                    break;
                case "divBoardCell":
                    OnCellClick( Id );
                    break;
                case "imgDelete":
                    OnDeleteClick( Id );
                    break;
                case "liWorker":
                    OnWorkerClick( );
                    break;
                case "liWorkerSelected":
                    OnWorkerSelected( Id );
                    break;
                case "liTreatSelected":
                    OnTreatSelected( Id );
                    break;
                case "btEditUpdate":
                    OnOkClick( );
                    break;
                case "btEditCancel":
                    OnEditActivityCloseClick( Id );
                    break;
                case "ddlTreat":
                    OnEditTreat( Id );
                    break;
                case "ddlWorker":
                    OnEditWorker( Id );
                    break;
                case "btInsRecLines":
                    OnRecurrenceClick( Id );
                    break;
                case "GroupSched_chkAllRooms":
                    OnGroupCheckAllRoomsClick( Id );
                    break;
                case "GroupSched_chkAllServiceWorkers":
                    OnGroupCheckAllServiceWorkersClick( Id );
                    break;
                case "GroupSched_btInsRecLines":
                    OnAutoScheduleClick( Id );
                    break;
                case "spnDate":
                    OnDateClick( Id );
                    break;
                case "ddlTimeStart":
                    OnTimeStartClick( Id );
                    break;
                case "ddlActivity":
                    OnEditActivity( Id );
                    break;
                case "liActivitySelected":
                    OnActivitySelected( Id );
                    break;
                case "ddlGender":
                    OnGenderClick( Id );
                    break;
            }
        }

        /// <summary>
        /// Routes change events by id prefix. Worker, activity, quantity and gender changes all go
        /// through OnAttributeChange, which rebuilds the row's activity from its controls.
        /// </summary>
        public virtual void OnChange( String Id )
        {
            var s = Id.Split(';')[0];
            switch (s)
            {
                case "ddlWorker":
                    OnAttributeChange( Id );
                    break;
                case "ddlTreat":
                    OnTreatChange( Id );
                    break;
                case "ddlActivity":
                    OnAttributeChange( Id );
                    break;
                case "ddlQty":
                    OnAttributeChange( Id );
                    break;
                case "ddlTimeStart":
                    OnTimeStartChange( Id );
                    break;
                case "ddlTimeEnd":
                    OnEndTimeChange( Id );
                    break;
                case "txtGuest":
                    OnGuestChange( Id );
                    break;
                case "txtRemark":
                    OnRemarkChange( Id );
                    break;
                case "ddlGender":
                    OnAttributeChange( Id );
                    break;
            }
        }

        /// <summary>
        /// An end option whose time part is "99:99" extends the list of lengths instead of choosing
        /// one. Any other choice is committed through OnAttributeChange.
        /// </summary>
        private void OnEndTimeChange( String Id )
        {
            var d = DocElement( Id );
            if( d.GetAttribute( "value" ).Split( '|' )[0] == "99:99" )
            {
                // The minutes after '|' become both the new starting point and the offset passed
                // to Durations. For example, a 10:00 start with 600 minutes continues the list
                // from 20:00.
                var Mins = Convert.ToInt16( d.GetAttribute( "value" ).Split( '|' )[1] );
                d.SetAttribute( "loaded", "true" );
                var StartTime = TimeStart( Id );
                StartTime = StartTime.AddMinutes( Mins );
                // The new range ends one board day later (TimeEnd minus TimeStart) plus one
                // ActvInterval. A board from 08:00 to 20:00 gives 12 hours, so a list starting at
                // 20:00 runs to 08:00 the next day plus the interval.
                var End = StartTime.AddHours( ( _Board.TimeEnd - _Board.TimeStart ).TotalHours );
                End = End.AddMinutes( _Board.ActvInterval );
                var Durs = _Board.Durations( StartTime, Mins, End );
                // The options are replaced, not appended, and the control is marked loaded so the
                // grid's lazy filler does not overwrite the extended list.
                d.InnerHtml = String.Empty;
                foreach( Duration Dur in Durs )
                {
                    AddOption( d, String.Format( "{0}|{1}", Dur.HhMm, Dur.Value ), Dur.Desc );
                }
            }
            else OnAttributeChange( Id );
        }

        /// <summary>
        /// Grid version of a start change. The length in minutes is kept, a new end is computed
        /// from the new start, and the result is committed.
        /// </summary>
        protected void OnTimeStartChange( String Id )
        {
            var SplittedId = Id.Split( ';' );
            var DdlTimeEnd = DocElement( String.Format( "ddlTimeEnd;{0};{1}", SplittedId[1], SplittedId[2] ) );
            // The end control's value is "HH:mm|minutes", and only the minutes are reused. For
            // example, "11:30|90" with a new start of 12:00 gives 13:30.
            var MinsToAdd = Convert.ToDouble( DdlTimeEnd.GetAttribute( "value" ).Split( '|' )[1] );
            DateTime Start = TimeStart( Id );
            var End = Start.AddMinutes( MinsToAdd );
            var Duration = DailySpaBoard.Duration( End, End - Start );
            // The end control is reduced to one selected option, so EditTiming(Id) reads the
            // recomputed end when OnAttributeChange runs.
            DdlTimeEnd.InnerHtml = String.Empty;
            AddSelected( DdlTimeEnd, String.Format( "{0}|{1}", Duration.HhMm, Duration.Value ), Duration.Desc );
            OnAttributeChange( Id );
        }

        /// <summary>
        /// The guest name is written straight into the cell's activity, without removing and
        /// re-adding it and without a redraw.
        /// </summary>
        protected void OnGuestChange( String Id )
        {
            var Splitted = RowCol( Id );
            var Row = Convert.ToInt16( Splitted.Item1 );
            var Col = Convert.ToInt16( Splitted.Item2 );
            _Board[Row, Col].Activity.Guest = DocElement( Id ).GetAttribute( "value" );
            _Board.MyBoardTimings = null;
        }

        /// <summary>
        /// Same direct write as OnGuestChange, for the remark text.
        /// </summary>
        protected void OnRemarkChange( String Id )
        {
            var Splitted = RowCol( Id );
            var Row = Convert.ToInt16( Splitted.Item1 );
            var Col = Convert.ToInt16( Splitted.Item2 );
            _Board[Row, Col].Activity.Remark = DocElement( Id ).GetAttribute( "value" );
            _Board.MyBoardTimings = null;
        }

        /// <summary>
        /// After user changed attribute of a cell, change the data-base accordingly
        /// </summary>
        /// <param name="Id">String encoding grid indexes and value of the element changed</param>
        protected virtual void OnAttributeChange( String Id )
        {
            // Commits any change in a grid row. The old activity is taken off the board, a new one
            // is built from the row's controls, and the old one is restored when the new one
            // conflicts.
            var Splitted = Id.Split( ';' );
            Int16 Row = Convert.ToInt16( Splitted[1] );
            Int16 Col = Convert.ToInt16( Splitted[2] );
            var Cell = _Board[Row, Col];
            // Field-by-field snapshot kept so the original can be re-added with AddMulti;
            // Therapist and Treat remain shared references.
            Activity Activity = new Activity {
                ActivityId = Cell.Activity.ActivityId,
                AddsLineId = Cell.Activity.AddsLineId,
                AltCol = Cell.Activity.AltCol,
                AltRow = Cell.Activity.AltRow,
                Col = Cell.Activity.Col,
                Desc = Cell.Activity.Desc,
                End = Cell.Activity.End,
                Guest = Cell.Activity.Guest,
                Interval = Cell.Activity.Interval,
                Link = Cell.Activity.Link,
                Mine = Cell.Activity.Mine,
                Qty = Cell.Activity.Qty,
                Remark = Cell.Activity.Remark,
                Row = Cell.Activity.Row,
                Start = Cell.Activity.Start,
                Therapist = Cell.Activity.Therapist,
                Treat = Cell.Activity.Treat,
                GenderId = Cell.Activity.GenderId,
                Gender = Cell.Activity.Gender
            };
            // A linked group leaves the board as a whole and its size becomes the quantity to
            // restore. A single cell is removed alone with a quantity of 1.
            if( Activity.Link > 0 )
            {
                Activity.Qty = _Board.Remove( Activity.Link );
            }
            else
            {
                Board.Remove( Activity.Row, Activity.Col );
                Activity.Qty = 1;
            }
            _Board.TimingsNo = -1;
            // The new timing is built only after removal, so the conflict check does not find the
            // activity clashing with its own earlier version.
            var NewTiming = EditTiming( Id );
            // do not allow modification to cells conflicting with others
            if( CellConflicts( NewTiming, Id ) )
            {
                _Board.AddMulti( Activity.Row, Activity.Col, Activity.Qty, Activity.Treat == null ? 0 : Activity.Treat.TreatId,
                    ( Activity.End - Activity.Start ).TotalMinutes, (Int16)(Activity.Therapist == null ? 0 : 
                    Activity.Therapist.WorkerId), Activity.Guest, Activity.Remark, Activity.GenderId, Activity.Gender, Activity.ActivityId );
                return;
            }
            // As in OnOkClick, Ticks takes the board's value only when more than one timing is
            // added.
            long Ticks = 0;
            if( NewTiming.Qty > 1 && Ticks == 0 )
                Ticks = _Board.Ticks;
            // do not add old one if date-time & Row have changed
            if ( NewTiming.Start < _Board.TimeEnd) // first batches are fit
                _Board.AddSingle( NewTiming, true, Ticks ); // padd it one by one
            else
                _Board.Timings.Add( NewTiming );
            // The current board is redrawn when the timing starts on the board's day or spans it.
            // For example, 23:00 the day before to 01:00 on the board's day still counts.
            // Otherwise Move jumps to the timing's start date.
            if( ( NewTiming.Start.Date == _Board.TimeStart.Date ) ||
                ( NewTiming.End.Date >= _Board.TimeStart.Date && NewTiming.Start.Date <= _Board.TimeStart.Date ) )
            {
                _Board.TimingsNo = -1;
                LoadBoard( );
                return;
            }
            Move( NewTiming.Start.Date );
        }

        /// <summary>
        /// Callback function, called when activity type (assotiaate to a cell within the board) has changed
        /// </summary>
        /// <param name="Id">Encoded string of cell location (Row-Col) boundto the activity assotiation</param>
        protected virtual void OnActivitySelected( String Id )
        {
            // Activity 0 is shown as translated "Select"; any other id shows the clicked item's
            // text.
            Int16 Activity = Convert.ToInt16( DocElement( Id ).GetAttribute( "value" ) );
            SelectActivity( Activity, Activity == 0 ? Translate( "Select" ) : DocElement( Id ).InnerText );
            Byte Type = _Board.ActivityTypes.Types[Activity].Type;
            // Types 7 and 17 use a worker: the worker button is shown and the stored worker
            // applied again. All other types clear and hide every worker control.
            if( Type == 7 || Type == 17 )
            {
                WorkersOpen = false;
                UlWorker.InnerHtml = String.Empty;
                BtnEditWorker.Style = "display:block";
                SelectWorker( System.Convert.ToInt32( UlWorker.GetAttribute( "selectedvalue" ) ), UlWorker.GetAttribute( "selectedstring" ) );
            }
            else
            {
                UlWorker.InnerHtml = String.Empty;
                UlWorker.SetAttribute( "selectedvalue", "0" );
                UlWorker.SetAttribute( "selectedstring", "" );
                UlWorker.Style = "display:none";
                BtnEditWorker.Style = "display:none";
                SpanWorker.Style = "display:none";
                SpanWorker.InnerText = Translate( "select" );
                WorkersOpen = false;
            }
            // Conflicts are recomputed with the new activity type in place.
            CellConflicts( );
        }

        /// <summary>
        /// When user has chose to edit activity within cell, render the assosiation to activity types list box
        /// </summary>
        /// <param name="Id">String encoding grid location (<c>Row</c>-<c>Col</c>) bound with the activity </param>
        protected virtual void OnEditActivity( String Id )
        {
            // Forwards to OnActivityClick; both are virtual, so a subclass can override either
            // one.
            OnActivityClick( Id );
        }

        /// <summary>
        /// Fills the grid's activity drop-down on first open with every activity type on the board,
        /// re-selecting the type stored before loading.
        /// </summary>
        protected virtual void OnActivityClick( String Id )
        {
            var Ul = DocElement( Id );
            if( Ul.GetAttribute( "loaded" ) == "true" )
                return;
            Ul.SetAttribute( "loaded", "true" );
            // Before loading, the control's first option holds the activity rendered by the style
            // sheet, and that value decides which new option is selected.
            String SelectedValue = Ul.Children[0].GetAttribute( "value" );
            Ul.InnerHtml = String.Empty;
            var Types = _Board.ActivityTypes.Values.ToList( );
            for( int I = 0; I < Types.Count; I++ )
            {
                var Type = Types[I];
                if( SelectedValue == Type.ActivityId.ToString() )
                    AddSelected( Ul, Type.ActivityId.ToString(), Type.Desc );
                else
                    AddOption( Ul, Type.ActivityId.ToString(), Type.Desc );
            }
        }

        /// <summary>
        /// Same show-span, hide-list and store-attributes pattern as SelectTreat. It closes the
        /// activity list only for a non-zero choice.
        /// </summary>
        protected void SelectActivity( Int32 Activity, String Desc )
        {
            SpanActivity.Style = "display:block";
            UlActivity.Style = "display:none";
            if( Activity == 0 )
            {
                UlActivity.SetAttribute( "selectedvalue", "0" );
                UlActivity.SetAttribute( "selectedstring", "" );
                SpanActivity.InnerText = Desc;
                return;
            }
            UlActivity.SetAttribute( "selectedvalue", Activity.ToString() );
            UlActivity.SetAttribute( "selectedstring", Desc );
            SpanActivity.InnerText = Desc;
            ActivitiesOpen = false;
        }

        /// <summary>
        /// When user wants to add new timing, hitting drop down <code>DdlTimeStart</code> on <code>mouseout</code>, populate it with relevant hours.
        /// </summary>
        protected void OnTimeStartClick( )
        {
            // Edit-panel start-time list, filled with the board's Hours when it holds at most the
            // single placeholder option that PopEdit leaves.
            if( DdlTimeStart == null )
                return;
            if( DdlTimeStart.Children.Count > 1 )
                return;
            String SelectedValue = DdlTimeStart.GetAttribute( "value" );
            DdlTimeStart.InnerHtml = String.Empty;
            foreach( String Hour in _Board.Hours() )
            {
                if( Hour == SelectedValue )
                    AddSelected( DdlTimeStart, SelectedValue, SelectedValue );
                else
                    AddOption( DdlTimeStart, Hour, Hour );
            }
        }

        /// <summary>
        /// Grid version of the start-time list, filled on first open and guarded by "loaded". The
        /// earlier value stays selected when it is still among the board's hours.
        /// </summary>
        protected void OnTimeStartClick( String Id )
        {
            var Ddl = DocElement( Id );
            if( Ddl.GetAttribute( "loaded" ) == "true" )
                return;
            Ddl.SetAttribute( "loaded", "true" );
            String SelectedValue = Ddl.GetAttribute( "value" );
            Ddl.InnerHtml = String.Empty;
            foreach( String Hour in _Board.Hours() )
            {
                if( Hour == SelectedValue )
                    AddSelected( Ddl, SelectedValue, SelectedValue );
                else
                    AddOption( Ddl, Hour, Hour );
            }
        }

        /// <summary>
        /// Before the calendar opens, each list in the edit panel is closed and its stored choice
        /// shown again, so no open drop-down is left behind the dialog.
        /// </summary>
        protected void OnDateClick( )
        {
            SelectWorker( Convert.ToInt32( UlWorker.GetAttribute( "selectedvalue" ) ), UlWorker.GetAttribute( "selectedstring" ) );
            UlWorker.InnerHtml = String.Empty;
            WorkersOpen = false;
            SelectActivity( Convert.ToInt32( UlActivity.GetAttribute( "selectedvalue" ) ), UlActivity.GetAttribute( "selectedstring" ) );
            ActivitiesOpen = false;
            // SelectTreat with the stored id does not trigger OnTreatChange because the id is
            // unchanged, except when it is 0, where OnTreatChange always runs.
            SelectTreat( Convert.ToInt32( UlTreat.GetAttribute( "selectedvalue" ) ), UlTreat.GetAttribute( "selectedstring" ) );
            TreatsOpen = false;
            // GetDate returns the board's StartDay when the dialog is cancelled or the picked date
            // falls outside the board's limits.
            var Date = GetDate();
            SpanDate.InnerHtml = Date.ToShortDateString();
            SpanDate.SetAttribute( "rawdate", Date.ToString( "ddMMyyyy" ) );
            CellConflicts( );
        }

        /// <summary>
        /// On user clicking on date component
        /// </summary>
        /// <param name="Id">String encoding grid location of the clicked date</param>
        protected void OnDateClick( String Id )
        {
            // Grid version of the date picker. The new date is shown, and the row is committed
            // only when the date really moves.
            var Span = DocElement( Id );
            // The end is read before rawdate is overwritten, so it still carries the old date used
            // in the comparison below.
            var EndTime = TimeEnd( Id );
            var Date = GetDate( );
            Span.InnerHtml = Date.ToShortDateString( );
            Span.SetAttribute( "rawdate", Date.ToString( "ddMMyyyy" ) );
            // Picking the date the row already has changes only the display text.
            if( EndTime.Date != Date )
                OnAttributeChange( Id );
        }
        
        /// <summary>
        /// Checks the timing in the edit panel against the board. Each header with a conflict is
        /// marked with the class "PayAttention_th", and the panel's Update button is disabled while
        /// any conflict remains.
        /// </summary>
        protected virtual void CellConflicts( )
        {
            // EditTiming throws when the quantity is 0, so no marks change in that case.
            var Timing = EditTiming( );
            // erase former indication, if any
            SpanDateHdr.SetAttribute( "classname", String.Empty );
            SpanTimeStartHdr.SetAttribute( "classname", String.Empty );
            SpanTimeEndHdr.SetAttribute( "classname", String.Empty );
            SpanTreatHdr.SetAttribute( "classname", String.Empty );
            SpanAttendantHdr.SetAttribute( "classname", String.Empty );
            SpanActivityHdr.SetAttribute( "classname", String.Empty );
            SpanQtyHdr.SetAttribute( "classname", String.Empty );
            // Item1 tells whether there are conflicts, and Item2 lists their reasons as EldeTro.eConflictType_t byte
            // codes. Item2 may be null even when Item1 is true.
            var Conflicts = _Board.CellConflicts( Timing );
            // When there are conflicts but no reasons, no header is marked; only the Update button
            // is disabled.
            if( Conflicts.Item1 )
            {
                if( Conflicts.Item2 != null )
                    foreach( var Reason in Conflicts.Item2 )
                        switch (Reason)
                        {
                            case (Byte)EldeTro.eConflictType_t.FaultDate:
                                SpanDateHdr.SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.Taken:
                                SpanTimeStartHdr.SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.TakenAfter:
                                SpanTimeEndHdr.SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.Treat:
                                SpanTreatHdr.SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.NotInRoster:
                                SpanAttendantHdr.SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.OutOfStock:
                                SpanActivityHdr.SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.Qty:
                                SpanQtyHdr.SetAttribute( "classname", "PayAttention_th" );
                                break;
                        }
                // pay attention (warning)
                BtnEditUpdate.SetAttribute( "disabled", "disabled" );
            }
            else  // okay
                BtnEditUpdate.SetAttribute( "disabled", String.Empty );
        }
        
        /// <summary>
        /// Grid version of the conflict check. It marks the row's controls instead of the panel
        /// headers, toggles "btUpdate", and returns whether any conflict was found.
        /// </summary>
        protected virtual Boolean CellConflicts( Activity Timing, String id )
        {
            var Splitted = id.Split( ';' );
            // erase former indication, if any
            // padd all fields corresponding to timing
            DocElement( String.Format( "spnDate;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", String.Empty );
            DocElement( String.Format( "ddlTimeStart;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", String.Empty );
            var DdlTimeEnd = DocElement( String.Format( "ddlTimeEnd;{0};{1}", Splitted[1], Splitted[2] ) );
            // Time end, treatment, worker and gender controls may be absent from a row, so they
            // are checked for null before their marks are cleared.
            if( DdlTimeEnd != null )
                DdlTimeEnd.SetAttribute( "classname", String.Empty );
            var DdlTreat = DocElement( String.Format( "ddlTreat;{0};{1}", Splitted[1], Splitted[2] ) );
            if ( DdlTreat != null)
                DdlTreat.SetAttribute( "classname", String.Empty );
            var DdlWorker = DocElement( String.Format( "ddlWorker;{0};{1}", Splitted[1], Splitted[2] ) );
            if (DdlWorker != null)
                DdlWorker.SetAttribute( "classname", String.Empty );
            DocElement( String.Format( "ddlActivity;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", String.Empty );
            DocElement( String.Format( "ddlQty;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", String.Empty );
            var DdlGender = DocElement( String.Format( "ddlGender;{0};{1}", Splitted[1], Splitted[2] ) );
            if ( DdlGender != null )
                DdlGender.SetAttribute( "classname", String.Empty );
            // The same board query as the panel version; the caller uses the returned flag to
            // decide between committing and restoring.
            var Conflicts = _Board.CellConflicts( Timing );
            if( Conflicts.Item1 )
            {
                if( Conflicts.Item2 != null )
                    foreach( var Reason in Conflicts.Item2 )
                        switch (Reason)
                        {
                            case (Byte)EldeTro.eConflictType_t.FaultDate:
                                DocElement( String.Format( "spnDate;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.Taken:
                                DocElement( String.Format( "ddlTimeStart;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.TakenAfter:
                                DocElement( String.Format( "ddlTimeEnd;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.Treat:
                                try
                                {
                                    DocElement( String.Format( "ddlTreat;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", "PayAttention_th" );
                                }
                                catch
                                {
                                }
                                break;
                            case (Byte)EldeTro.eConflictType_t.NotInRoster:
                                DocElement( String.Format( "ddlWorker;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.OutOfStock:
                                DocElement( String.Format( "ddlActivity;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.Qty:
                                DocElement( String.Format( "ddlQty;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", "PayAttention_th" );
                                break;
                            case (Byte)EldeTro.eConflictType_t.WorkerGenderOutOfStock:
                                try
                                {
                                    DocElement( String.Format( "ddlGender;{0};{1}", Splitted[1], Splitted[2] ) ).SetAttribute( "classname", "PayAttention_th" );
                                }
                                catch
                                {
                                }
                                break;
                        }
                // pay attention (warning)
                DocElement( "btUpdate" ).SetAttribute( "disabled", "disabled" );
            }
            else  // okay
                DocElement( "btUpdate" ).SetAttribute( "disabled", String.Empty );
            // True means the timing conflicts. OnAttributeChange then re-adds the original
            // activity instead of the edited one.
            return Conflicts.Item1;
        }

        /// <summary>
        /// Gather value of all controls to padd for a Timing
        /// </summary>
        /// <returns>The timing as currently edited</returns>
        protected virtual Activity EditTiming( )
        {
            // Builds an Activity from the edit panel's controls. What it reads depends on the
            // activity type: types 3 and 7 take a treatment, and types 7 and 17 take a worker.
            Activity Activity = new Activity( );
            Activity.ActivityId = Convert.ToInt16( UlActivity.GetAttribute( "selectedvalue" ) );
            // Looking up the type throws when the selected activity id is not among the board's
            // activity types, for example when the activity control still reads "0".
            Byte Type = _Board.ActivityTypes.Types[Activity.ActivityId].Type;
            if ( Type == 3 || Type == 7 )
            {
                var Value = UlTreat.GetAttribute( "selectedvalue" );
                if( Value != "0" )
                {
                    Int64 TreatId = Convert.ToInt64( Value );
                    Activity.Treat = new Treatment {
                        TreatId = TreatId,
                        Desc = TreatId > 0 ? UlTreat.GetAttribute( "selectedstring" ) : Translate( "Activity" )
                    };
                    // For type 7 the worker is read only inside the treatment branch, so a type 7
                    // activity without a treatment gets no Therapist.
                    if ( Type == 7 )
                    {
                        Int16 TherapistId = 0;
                        Value = UlWorker.GetAttribute( "selectedvalue" );
                        if( Value != "0" )
                            TherapistId = Convert.ToInt16( Value );
                        Activity.Therapist = new Worker {
                            WorkerId = TherapistId,
                            Name = TherapistId > 0 ? UlWorker.GetAttribute( "selectedstring" ) : null
                        };
                    }
                }
            }
            else if( Type == 17 )
            {
                // Type 17 takes a worker with no treatment; a worker value of "0" becomes WorkerId
                // 0 with no name.
                Int16 TherapistId = 0;
                var Value = UlWorker.GetAttribute( "selectedvalue" );
                if( Value != "0" )
                    TherapistId = Convert.ToInt16( Value );
                Activity.Therapist = new Worker
                {
                    WorkerId = TherapistId,
                    Name = TherapistId > 0 ? UlWorker.GetAttribute("selectedstring") : null
                };
            }
            // Start and end combine the panel's rawdate with its start and end time controls, so
            // both fall on the same calendar day.
            Activity.Start = TimingStart;
            Activity.End = TimingEnd;
            // remember remark must be pre-cleared since remarks may be copied 
            Activity.Remark = String.IsNullOrEmpty( TxtRemark.GetAttribute( "value" ) ) && String.IsNullOrEmpty( Activity.Remark )
                ? Activity.Remark : TxtRemark.GetAttribute( "value" );
            // remember guest name must be pre-cleared since guests may be copied 
            Activity.Guest = String.IsNullOrEmpty( TxtGuest.GetAttribute( "value" ) ) && String.IsNullOrEmpty( Activity.Guest )
                ? Activity.Guest : TxtGuest.GetAttribute( "value" );
            // A disabled quantity control counts as 1, whatever it displays. PopEdit disables it
            // for filled type 7 cells.
            Int16 Quantity = Convert.ToInt16( DdlQuantity.GetAttribute( "value" ) );
            if (System.Convert.ToBoolean(DdlQuantity.GetAttribute("disabled")))
                Quantity = 1;
            // A quantity of 0 is refused by throwing. Callers such as OnOkClick and CellConflicts
            // stop at this point.
            if( Quantity == 0 )
                throw new Exception( );
            Activity.Qty = Quantity;
            return Activity;
        }

        /// <summary>
        /// Grid version: builds the timing from the controls at the id's row and column. Timings
        /// built here are marked Mine.
        /// </summary>
        virtual protected Activity EditTiming( String Id )
        {
            // edited timing
            var Splitted = Id.Split( ';' );
            Activity Timing = new Activity { Mine = true };
            var DdlActivity = DocElement( String.Format( "ddlActivity;{0};{1}", Splitted[1], Splitted[2] ) );
            Timing.ActivityId = Convert.ToInt16( DdlActivity.Children[Convert.ToInt16( DdlActivity.GetAttribute( "selectedindex" ) )].GetAttribute( "value" ) );
            Byte ActivityType = _Board.ActivityTypes.Types[Timing.ActivityId].Type;
            Int64 TreatId = 0;
            String Treat = null;
            // For types 3 and 7 the treatment is read from ddlTreat. A missing control or a bad
            // index leaves id 0 with the translated "Activity" as description.
            if ( ActivityType == 3 || ActivityType == 7 )
            {
                try
                {
                    var DdlTreat = DocElement( String.Format( "ddlTreat;{0};{1}", Splitted[1], Splitted[2] ) );
                    Int16 Sel = Convert.ToInt16( DdlTreat.GetAttribute( "selectedindex" ) );
                    TreatId = Convert.ToInt64( DdlTreat.Children[Sel].GetAttribute( "value" ) );
                    Treat = DdlTreat.Children[Sel].GetAttribute( "text" );
                }
                catch
                {
                    Treat = Translate( "Activity" );
                }
            }
            // Every timing built here gets a Treatment object. Types other than 3 and 7 carry id 0
            // and a null description.
            Timing.Treat = new Treatment { TreatId = TreatId, Desc = Treat };
            // Types 7 and 17 read the worker from ddlWorker; when that fails, id 0 with no name is
            // kept.
            if ( ActivityType == 17 || ActivityType == 7 )
            {
                Int16 WorkerId = 0;
                String Worker = null;
                var DdlWorker = DocElement( String.Format( "ddlWorker;{0};{1}", Splitted[1], Splitted[2] ) );
                try
                {
                    Int32 Sel = Convert.ToInt16( DdlWorker.GetAttribute("selectedindex" ) );
                    WorkerId = Convert.ToInt16( DdlWorker.Children[Sel].GetAttribute( "value" ) );
                    Worker = DdlWorker.Children[Sel].GetAttribute( "text" );
                }
                catch
                {
                }
                Timing.Therapist = new Worker { WorkerId = WorkerId, Name = Worker };
            }
            Timing.Start = TimeStart( Id );
            // The length is the minutes after '|' in the row's end control, converted to Int16.
            // For example, "10:45|45" with a 10:00 start gives an end of 10:45.
            var MinsToAdd = Convert.ToInt16( DocElement( String.Format( "ddlTimeEnd;{0};{1}", Splitted[1], Splitted[2] ) ).GetAttribute( "value" ).Split( '|' )[1] );
            Timing.End = Timing.Start.AddMinutes( MinsToAdd );
            var TxtRemark = DocElement( String.Format( "txtRemark;{0};{1}", Splitted[1], Splitted[2] ) );
            Timing.Remark = String.IsNullOrEmpty( TxtRemark.GetAttribute( "value" ) ) ? String.Empty : 
                TxtRemark.GetAttribute( "value" );
            var TxtGuest = DocElement( String.Format( "txtGuest;{0};{1}", Splitted[1], Splitted[2] ) );
            Timing.Guest = String.IsNullOrEmpty( TxtGuest.GetAttribute( "value" ) ) ? String.Empty : 
                TxtGuest.GetAttribute( "value" );
            var DdlQuantity = DocElement( String.Format( "ddlQty;{0};{1}", Splitted[1], Splitted[2] ) );
            Int16 Qty = Convert.ToInt16( DdlQuantity.Children[Convert.ToInt16( DdlQuantity.GetAttribute( "selectedindex" ) )].GetAttribute( "value" ) );

            // Gender is read only when there is no therapist or the therapist id is 0. Any read
            // failure leaves the timing's gender fields untouched.
            if ( Timing.Therapist == null || (Timing.Therapist != null && Timing.Therapist.WorkerId == 0))
            {
                try
                {
                    var DdlGender = DocElement( String.Format( "DdlGender;{0};{1}", Splitted[1], Splitted[2] ) );
                    Int16 Sel = Convert.ToInt16( DdlGender.GetAttribute( "selectedindex" ) );
                    Byte Gender = Convert.ToByte( DdlGender.Children[Sel].GetAttribute( "value" ) );
                    Timing.GenderId = Gender;
                    Timing.Gender = ToGender(Gender);
                }
                catch
                {
                }
            }

            // As in the panel version, a quantity of 0 throws instead of returning a timing.
            if( Qty == 0 )
                throw new Exception( );
            Timing.Qty = Qty;
            return Timing;
        }

        /// <summary>
        /// Maps 0 to null, 1 to translated "male", and any other value to translated "female".
        /// </summary>
        private String ToGender( Byte Gender )
        {
            if( Gender == 0 )
                return null;
            if( Gender == 1 )
                return Translate( "male" );
            return Translate( "female" );
        }

        /// <summary>
        /// Extract Timing start from controls
        /// </summary>
        protected DateTime TimingStart
        {
            // Combines the panel's rawdate ("ddMMyyyy") with the start control's "HH:mm", with
            // seconds set to 0. A missing or malformed value makes ParseExact throw
            // FormatException.
            get
            {
                var RawDate = DateTime.ParseExact( SpanDate.GetAttribute( "rawdate" ), "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None );
                var Raw = DateTime.ParseExact( DdlTimeStart.GetAttribute( "value" ), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None );
                return new DateTime( RawDate.Year, RawDate.Month, RawDate.Day, Raw.Hour, Raw.Minute, 0 );
            }
        }

        /// <summary>
        /// Grid version: reads spnDate and ddlTimeStart at the id's row and column and combines
        /// them the same way.
        /// </summary>
        protected DateTime TimeStart( String Id )
        {
            var Splitted = Id.Split( ';' );
            var RawDate = DateTime.ParseExact( DocElement( String.Format( "spnDate;{0};{1}", Splitted[1], Splitted[2] ) ).GetAttribute( "rawdate" ), "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None );
            var Raw = DateTime.ParseExact( DocElement( String.Format( "ddlTimeStart;{0};{1}", Splitted[1], Splitted[2] ) ).GetAttribute( "value" ), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None );
            return new DateTime( RawDate.Year, RawDate.Month, RawDate.Day, Raw.Hour, Raw.Minute, 0 );
        }

        /// <summary>
        /// Extract Timing end from controls
        /// </summary>
        protected DateTime TimingEnd
        {
            // Uses only the part of the end option before '|' as the clock time, on the same day
            // as the start.
            get
            {
                var RawDate = DateTime.ParseExact( SpanDate.GetAttribute( "rawdate" ), "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None );
                var Raw = DateTime.ParseExact( DdlTimeEnd.GetAttribute( "value" ).Split( '|' )[0], "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None );
                return new DateTime( RawDate.Year, RawDate.Month, RawDate.Day, Raw.Hour, Raw.Minute, 0 );
            }
        }

        /// <summary>
        /// Grid version of the end: date from spnDate, time from the part before '|' in the row's
        /// ddlTimeEnd.
        /// </summary>
        protected DateTime TimeEnd( String Id )
        {
            var Splitted = Id.Split( ';' );
            var RawDate = DateTime.ParseExact( DocElement( String.Format( "spnDate;{0};{1}", Splitted[1], Splitted[2] ) ).GetAttribute( "rawdate" ), "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None );
            var Raw = DateTime.ParseExact( DocElement( String.Format( "ddlTimeEnd;{0};{1}", Splitted[1], Splitted[2] ) ).GetAttribute( "value" ).Split( '|' )[0], "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None );
            return new DateTime( RawDate.Year, RawDate.Month, RawDate.Day, Raw.Hour, Raw.Minute, 0 );
        }

        /// <summary>
        /// Initiate an instance of <see cref="frmCalendar1"/>
        /// </summary>
        /// <returns>Selected date</returns>
        private DateTime GetDate( )
        {
            // Opens the calendar near the cursor, 20 pixels up and left of it, modal to the parent
            // form and starting at the board's StartDay.
            _Parent.Cursor = new Cursor( Cursor.Current.Handle );
            var Point = Cursor.Position;
            var X = Point.X - 20;
            var Y = Point.Y - 20;
            var Form = new frmCalendar1( _Token, _Local, X, Y )
            {
                dt = _Board.StartDay.Date
            };
            Form.ShowDialog( _Parent );
            // The fallback is the board's StartDay, returned on cancel and for dates before
            // LimitStart or after LimitEnd.
            var Date = _Board.StartDay.Date;
            if( Form.DialogResult != DialogResult.OK )
                return Date;
            if( Form.dt < _Board.LimitStart.Date || Form.dt > _Board.LimitEnd.Date )
                return Date;
            return Form.dt.Date;
        }

        /// <summary>
        /// Toggles the panel's treatment list: closing resets the treatment to "select", and
        /// opening shows and fills the list.
        /// </summary>
        protected void OnEditTreat( )
        {
            if( TreatsOpen )
            {
                TreatsOpen = false;
                SelectTreat( 0, Translate( "select" ) );
                return;
            }
            TreatsOpen = true;
            SpanTreat.Style = "display:none";
            UlTreat.Style = "display:block";
            OnTreatClick( );
        }

        protected void OnEditTreat( String Id )
        {
            OnTreatClick( Id );
        }

        /// <summary>
        /// Toggles the panel's worker list the same way. Closing also recomputes conflicts, because
        /// the worker becomes 0.
        /// </summary>
        protected virtual void OnEditWorker( )
        {
            if( WorkersOpen )
            {
                WorkersOpen = false;
                SelectWorker( 0, Translate( "select" ) );
                CellConflicts( );
                return;
            }
            WorkersOpen = true;
            SpanWorker.Style = "display:none";
            UlWorker.Style = "display:block";
            OnWorkerClick( );
        }

        protected virtual void OnEditWorker( String Id )
        {
            OnWorkerClick( Id );
        }

        /// <summary>
        /// Any room checkbox click reloads the treatment list from the rooms now checked.
        /// </summary>
        public void OnGroupActivityClick( String Id )
        {
            LoadGroupSchedTreats( );
        }

        protected virtual void LoadGroupSchedTreats( )
        {
            // With the all-rooms checkbox unchecked, both the treatment list and the worker table
            // are emptied and nothing else loads.
            if( !Convert.ToBoolean( GroupSchedChkAllRooms.GetAttribute( "checked" ) ) ) // not interested?
            {
                GroupSchedTreatType.InnerHtml = null;
                GroupSchedTblServiceWorkers.InnerHtml = null;
                return;
            }
            // Room checkboxes are scanned from "TblRooms_bRoom;0" upward until the first missing
            // id, which the gap-free numbering in bt_Click guarantees ends the scan.
            var Row = 0;
            List<Treatment> Treatments = new List<Treatment>( );
            while( true )
            {
                var Tbl = _Parent.WebBrowser.Document.GetElementById( String.Format( "TblRooms_bRoom;{0}", Row ) );
                if( Tbl == null )
                    break;
                // The treatments of every checked room's department are merged with Union, so a
                // treatment that Union treats as equal appears once.
                if( Convert.ToBoolean( Tbl.GetAttribute( "checked" ) ) )
                    Treatments = Treatments.Union( _Board.DeptTreatments( Convert.ToInt16( Tbl.GetAttribute( "deptid" ) ) ) ).ToList( );
                Row++;
            }
            GroupSchedTreatType.InnerHtml = null;
            // The "select" option with value 0 is added only when at least one treatment was
            // found.
            if( Treatments.Count > 0 )
            {
                var Option = _Parent.WebBrowser.Document.CreateElement( "OPTION" );
                Option.SetAttribute( "value", ( 0 ).ToString( ) );
                Option.InnerText = Translate( "select" );
                GroupSchedTreatType.AppendChild( Option );
            }
            foreach( Treatment Treatment in Treatments )
            {
                var Option = _Parent.WebBrowser.Document.CreateElement( "OPTION" );
                Option.SetAttribute( "value", Treatment.TreatId.ToString( ) );
                Option.InnerText = Treatment.Desc;
                GroupSchedTreatType.AppendChild( Option );
            }
            // The worker table depends on the chosen treatment, so it is rebuilt each time the
            // treatment list changes.
            LoadGroupSchedWorkers( );
        }

        public void OnGroupCheckAllRoomsClick( String Id )
        {
            LoadGroupSchedTreats( );
        }

        public void OnGroupTreatTypeChange( String Id )
        {
            LoadGroupSchedWorkers( );
        }

        protected void LoadGroupSchedWorkers( )
        {
            // The worker table is emptied first, so each early return below leaves it empty.
            GroupSchedTblServiceWorkers.InnerHtml = null;
            if( !Convert.ToBoolean( GroupSchedChkAllServiceWorkers.GetAttribute( "checked" ) ) ) // not interested?
                return;
            // No treatment list, or its "select" option chosen, means there is nothing to match
            // workers against.
            if( GroupSchedTreatType.Children.Count == 0 || GroupSchedTreatType.GetAttribute( "value" ) == "0" )
                return;
            var TreatId = Convert.ToInt64( GroupSchedTreatType.GetAttribute( "value" ) );
            String Workers = null;
            // The session value is a minute offset from the board's TimeStart; for example, 08:00
            // with "90" gives 09:30. The window then lasts ExtraDuration minutes.
            var Time = GroupSchedTimeStart.GetAttribute( "value" ); 
            // Copies of the attendants, all marked Enabled, are handed to ApplyRoster, which
            // decides who stays enabled for the window.
            var Start = _Board.Attendants.Values.ToList( ).Select( W => new Worker { Enabled = true, Treats = W.Treats, WorkerId = W.WorkerId, Name = W.Name } ).ToList( );
            var Now = _Board.TimeStart.AddMinutes( Convert.ToDouble( Time ) );
            var End = Now.AddMinutes( _Board.ExtraDuration );
            Start = _Board.ApplyRoster( Start, Now, End );
            var Row = 0;
            for( int I=0; I<Start.Count; I++ )
            {
                var Attendant = Start[I];
                // Only enabled attendants who qualify for the treatment are listed. Their
                // checkboxes are numbered from 0 without gaps, so OnAutoScheduleClick can scan
                // them up to the first missing id.
                if( Attendant.Qualify( TreatId ) && Attendant.Enabled )
                {
                    Workers += String.Format( "<tr><td width=\"20\"><input type=\"checkbox\" checked id=\"TblRooms_bServiceWorkers;{0}\" value=\"{1}\"/></td><td>{2}</td></tr>", Row,
                        Attendant.WorkerId, Attendant.Name );
                    Row++;
                }
            } // for
            GroupSchedTblServiceWorkers.InnerHtml = String.Format( "<table>{0}</table>", Workers );
        }

        public void OnGroupCheckAllServiceWorkersClick( String Id )
        {
            LoadGroupSchedWorkers( );
        }

        public void OnGroupTimeStartChange( String Id )
        {
            LoadGroupSchedWorkers( );
        }

        /// <summary>
        /// Lets the user pick a date in the calendar, opened near the cursor or at 200,200 when the
        /// cursor cannot be read. The earliest date offered is one year back from now, and null is
        /// returned on cancel.
        /// </summary>
        private DateTime? SelectedDate
        {
            get
            {
                Int32 X, Y;
                try
                {
                    _Parent.Cursor = new Cursor( Cursor.Current.Handle );
                    var Point = Cursor.Position;
                    X = Point.X - 20;
                    Y = Point.Y - 20;
                }
                catch
                {
                    X = Y = 200;
                }
                var Form = new frmCalendar1( _Token, _Local, X, Y )
                {
                    dt = _Board.StartDay.Date,
                    MinDt = DateTime.Now.AddMonths( -12 )
                };
                // No range check against LimitStart or LimitEnd is made here. Move applies those
                // limits, while the SelectDate case in bt_Click writes the date as picked.
                Form.ShowDialog();
                if( Form.DialogResult != DialogResult.OK )
                    return null;
                return Form.dt;
            }
        }

        /// <summary>
        /// Loads the board for another day and carries the timings over. Dates outside
        /// LimitStart..LimitEnd are ignored without any change.
        /// </summary>
        protected void Move( DateTime Date )
        {
            if( Date.Date < _Board.LimitStart.Date || Date.Date > _Board.LimitEnd.Date )
                return;
            _Board.MyBoardTimings = null;
            // MyTimings is the list object returned by SpaTimings, and the loop below adds to it
            // in place before it is handed to the new board.
            var MyTimings = _Board.SpaTimings;
            var InitialCount = MyTimings.Count;
            // Collects timings for the new board. A timing is added when the list was empty before
            // this loop or when its date differs from the first entry's date, so entries on that
            // first date are not added again.
            foreach( Activity Timing in Board.Timings )
            {
                if( InitialCount == 0 )
                    MyTimings.Add( Timing );
                else
                    if( Timing.Start.Date != MyTimings[0].Start.Date )
                    MyTimings.Add( Timing );
            }
            // The new board copies every setting from the old one except the day, and then
            // receives the carried timings.
            _Board = NewBoard( Date );
            _Board.Timings = MyTimings;
            LoadBoard ();
            // The group scheduling area is closed and its date cleared, because its fields refer
            // to the previous day.
            OpenGroupSchedule = false;
            GroupSchedDate.SetAttribute( "value", String.Empty );
        }

        public void OnAutoScheduleClick( String Id )
        {
            // With "cbCurrentState" checked, the board must be in between with quantity left, and
            // the schedule is added to the current timings. Unchecked, the board is rebuilt from
            // the scheduled timings alone.
            bool DoNotChangeCurrentState = Convert.ToBoolean(this.DoNotChangeCurrentState.GetAttribute( "checked" ));
            if ( DoNotChangeCurrentState == true )
                TryMoveNext( new List<HtmlElement>( ) );

            // The break between activities comes from "GroupSched_iBreak", and the treatment from
            // the group treatment list, converted to Int16.
            var Intervals = Convert.ToInt16( DocElement( "GroupSched_iBreak" ).GetAttribute( "value" ) );
            Int16 TreatId = Convert.ToInt16( GroupSchedTreatType.GetAttribute( "value" ) );
            var Time = GroupSchedTimeStart.GetAttribute( "value" );
            var StartTime = _Board.TimeStart.AddMinutes( Convert.ToDouble( Time ) );
            var Row = 0;
            List<Int16> Rooms = new List<Int16>();
            // Checked rooms are collected from "TblRooms_bRoom;N" until the first missing id; each
            // value is an activity id.
            while( true )
            {
                var Checkbox = DocElement( String.Format( "TblRooms_bRoom;{0}", Row ) );
                if( Checkbox == null )
                    break;
                if( Convert.ToBoolean( Checkbox.GetAttribute( "checked" ) ) )                                     
                {
                    Rooms.Add( Convert.ToInt16( Checkbox.GetAttribute( "value" ) ) );
                }
                Row++;
            }
            Row = 0;
            List<Int32> AttendantList = new List<Int32>();
            // Attendants are collected only when a treatment is chosen and the all-workers
            // checkbox is checked; otherwise an empty list is passed.
            if( TreatId > 0 && GroupSchedChkAllServiceWorkers != null && Convert.ToBoolean(GroupSchedChkAllServiceWorkers.GetAttribute( "checked" ) ))
            {
                while( true )
                {
                    var Checkbox = DocElement( String.Format( "TblRooms_bServiceWorkers;{0}", Row ) );
                    if( Checkbox == null )
                        break;
                    if( Convert.ToBoolean( Checkbox.GetAttribute( "checked" ) ) )
                    {
                        AttendantList.Add( Convert.ToInt32( Checkbox.GetAttribute( "value" ) ) );                        
                    }
                    Row++;
                }
            }
            // Keeping the current state asks only for the remaining quantity, Qty minus TimingsNo.
            // Starting over asks for the full Qty.
            Int16 Quantity = (Int16)( _Board.Qty - _Board.TimingsNo );
            if ( DoNotChangeCurrentState == false )
                Quantity = _Board.Qty;
            var Timings = _Board.AutoSchedule( Intervals, TreatId, StartTime, Rooms, AttendantList, DoNotChangeCurrentState, Quantity );
            // The returned lines are added one by one to the current board, then the board is
            // redrawn and the area closed.
            if( DoNotChangeCurrentState == true )
            {
                foreach( BCActivityLine Timing in Timings )
                    _Board.AddSingle( Timing, false, String.Empty, 0 );
                _Board.TimingsNo = -1;
                LoadBoard( );
                OpenGroupSchedule = false;
            }
            else
            {
                // Each returned line becomes a Mine activity on the board's AddsLineId, with its
                // worker, treatment, gender and times copied over.
                List<Activity> Target = new List<Activity>();
                foreach( var Timing in Timings )
                {
                    Target.Add( new Activity {
                        ActivityId = Timing.iActivityId,
                        AddsLineId = _Board.AddsLineId,
                        End = Timing.dtEnd,
                        Guest = Timing.sGuestName,
                        Interval = Timing.iActvInterval,
                        Qty = Timing.iQty,
                        Remark = Timing.sRemark,
                        Start = Timing.dtStart,
                        Therapist = new Worker { WorkerId = Timing.iWorkerId, Gender = Timing.iGender },
                        Treat = new Treatment { TreatId = Timing.iTreatId },
                        Mine = true,
                        GenderId = Timing.iGender,
                        Gender = ToGender(Timing.iGender)
                    } );
                }
                // The current board is dropped and a fresh one for the same day receives only the
                // scheduled activities.
                _Board = NewBoard( _Board.TimeStart.Date );
                _Board.Timings = Target;
                LoadBoard( );
                OpenGroupSchedule = false;
            }
        }

        /// <summary>
        /// On user clicking on "recurrence", repeat the first timing on the chosen week days until the quantity is covered
        /// </summary>
        /// <param name="Id"></param>
        public void OnRecurrenceClick( String Id )
        {
            // Requires the board to be in between with quantity left; TryMoveNext throws
            // otherwise.
            TryMoveNext( new List<HtmlElement>( ) );
            // The pattern is the first timing whose AddsLineId equals the board's AddsId; without
            // one nothing happens.
            var TimingList = _Board.AddSpaTimings.Timings.Where(T => T.AddsLineId == _Board.AddsId ).ToList( );
            if( TimingList.Count == 0 )
                return;
            var First = TimingList[0];
            Int32 Days = 0;
            // Days is a bit mask in which checkbox "DayName_d" for d from 1 to 7 sets bit 2^d.
            // Checking DayName_1 and DayName_3 gives 2 + 8 = 10.
            for ( int Day = 1; Day <= 7; Day++ )
            {
                var Tbl = _Parent.WebBrowser.Document.GetElementById( String.Format( "DayName_{0}", Day ) );
                if( Convert.ToBoolean( Tbl.GetAttribute( "checked" ) ) )
                    Days += Convert.ToInt32( Math.Pow( 2, Day ) );
            }
            if( Days == 0 )
                return;
            var Timings = new List<Activity>( );
            int Quantity = _Board.Qty;
            DateTime Start = First.Start;
            while( Quantity > 0 )
            {
                // look only for chosen days
                while( ( Convert.ToInt32( Math.Pow( 2, ( 1 + Convert.ToInt32( Start.DayOfWeek ) ) ) ) & Days ) == 0 )
                    Start = Start.AddDays( 1 );
                // Each repetition consumes First.Qty of the board's Qty. With Qty 5 and First.Qty
                // 2, two repetitions are made, and the remaining 1 stops the loop.
                if( First.Qty > Quantity || First.Qty <= 0 )
                    break;
                // Every copy keeps the first timing's clock time and length on the matched day,
                // and its Interval is that length in minutes.
                var E = Start.AddMinutes( ( First.End - First.Start ).TotalMinutes );
                Activity Timing = new Activity {
                    ActivityId = First.ActivityId,
                    Interval = (Int32)( E - Start ).TotalMinutes,
                    AddsLineId = First.AddsLineId,
                    Qty = First.Qty,
                    Treat = new Treatment { TreatId = (First.Treat == null)? 0 : First.Treat.TreatId },
                    Therapist = new Worker { WorkerId = (First.Therapist == null) ? (Int16)0 : First.Therapist.WorkerId, Gender = (First.Therapist == null) ? (byte)0 : (First.Therapist.Gender) },
                    Start = Start,
                    End = E,
                    Guest = First.Guest,
                    Remark = First.Remark,
                    Mine = true,
                    GenderId = First.GenderId,
                    Gender = First.Gender
                };
                Timings.Add( Timing );
                // After a copy, the search resumes the next day, so one date is used at most once.
                Quantity -= First.Qty;
                Start = Start.AddDays( 1 );
            } // while
            // A fresh board for the current day receives only the generated timings; the timings
            // previously on the board are not kept.
            _Board = NewBoard( _Board.TimeStart.Date );
            _Board.Timings = Timings;
            LoadBoard();
            OpenRecurrence = false;
        }

        protected HtmlElement GroupSchedTimeStart
        {
            get { return DocElement( "GroupSched_TimeStart" ); }
        }

        protected HtmlElement GroupSchedTreatType
        {
            get { return DocElement( "GroupSched_TreatType" ); }
        }

        protected HtmlElement GroupSchedChkAllRooms
        {
            get { return DocElement( "GroupSched_chkAllRooms" ); }
        }

        HtmlElement GroupSchedChkAllServiceWorkers
        {
            get { return DocElement( "GroupSched_chkAllServiceWorkers" ); }
        }

        HtmlElement GroupSchedTblRooms
        {
            get { return DocElement( "GroupSched_TblRooms" ); }
        }

        HtmlElement GroupSchedTblServiceWorkers
        {
            get { return DocElement( "GroupSched_TblServiceWorkers" ); }
        }

        protected HtmlElement DoNotChangeCurrentState
        {
            get { return DocElement( "cbCurrentState" ); }
        }

        HtmlElement GroupSchedArea
        {
            get { return DocElement( "GroupSchedArea" ); }
        }

        HtmlElement ShowGroupSched
        {
            get { return DocElement( "btShow_GroupSched" ); }
        }

        HtmlElement ShowRecurrence
        {
            get { return DocElement( "btShow_Recurrence" ); }
        }

        HtmlElement RecurrenceArea
        {
            get { return DocElement( "RecurrenceArea" ); }
        }

        /// <summary>
        /// Every element lookup goes through here; it returns null when the page has no such id,
        /// and needs _Parent to be set.
        /// </summary>
        protected HtmlElement DocElement( String Id )
        {
            return _Parent.WebBrowser.Document.GetElementById( Id );
        }

        protected Boolean OpenGroupSchedule
        {
            // The area counts as open when its inline style contains "block".
            get
            {
                if( GroupSchedArea.Style.IndexOf( "block" ) > -1 )
                    return true;
                return false;
            }
            // Opening or closing swaps "_Down" and "_UP" in the toggle button's image source, so
            // the arrow follows the area's state.
            set
            {
                String CurrentDirection = null;
                String NewDirection = null;
                String NewState = null;
                if ( value )
                {
                    CurrentDirection = "_Down";
                    NewDirection = "_UP";
                    NewState = "block";
                }
                else
                {
                    // Closing resets every group scheduling field: date, sessions, treatments,
                    // room and worker tables, and the checkboxes. Clearing the session list makes
                    // the next opening refill it.
                    CurrentDirection = "_UP";
                    NewDirection = "_Down";
                    NewState = "none";
                    GroupSchedDate.SetAttribute( "value", String.Empty );
                    GroupSchedTimeStart.InnerHtml = null;
                    GroupSchedTreatType.InnerHtml = null;
                    GroupSchedChkAllRooms.SetAttribute( "checked", true.ToString( ) );
                    GroupSchedChkAllServiceWorkers.SetAttribute( "checked", true.ToString( ) );
                    GroupSchedTblRooms.InnerHtml = null;
                    GroupSchedTblServiceWorkers.InnerHtml = null;    
                    DoNotChangeCurrentState.SetAttribute( "checked", false.ToString( ) );                
                }
                // The whole inline style is replaced, not edited, so the area's width and
                // alignment are written together with the display state.
                GroupSchedArea.Style = String.Format( "width:600px;display:{0};text-align:right;float:right", NewState );
                ShowGroupSched.SetAttribute( "src", ShowGroupSched.GetAttribute( "src" ).Replace( CurrentDirection, NewDirection ) );
            }
        }
        
        /// <summary>
        /// Same open test and arrow swap as OpenGroupSchedule, without resetting any fields on
        /// close.
        /// </summary>
        private Boolean OpenRecurrence
        {
            get
            {
                if( RecurrenceArea.Style.IndexOf( "block" ) > -1 )
                    return true;
                return false;
            }
            set
            {
                String CurrentDirection = null;
                String NewDirection = null;
                String NewState = null;
                if( value )
                {
                    CurrentDirection = "_Down";
                    NewDirection = "_UP";
                    NewState = "block";
                }
                else
                {
                    CurrentDirection = "_UP";
                    NewDirection = "_Down";
                    NewState = "none";
                }
                RecurrenceArea.Style = String.Format( "width:600px;display:{0};text-align:right;float:right", NewState );
                ShowRecurrence.SetAttribute( "src", ShowRecurrence.GetAttribute( "src" ).Replace( CurrentDirection, NewDirection ) );
            }
        }

        HtmlElement CalButtons
        {
            get { return DocElement( "GDateButtons" ); }
        }

        /// <summary>
        /// Factory creating a board for a given day
        /// </summary>
        /// <param name="Date"></param>
        /// <returns>some class derived from <see cref="DailySpaBoard"/></returns>
        protected virtual DailySpaBoard NewBoard( DateTime Date )
        {
            // Builds a board for another day, copying every setting from the current board and
            // passing no Guess activity. Subclasses can return a derived board.
            return new DailySpaBoard( (_Data as BCDBInterface), (Int16)_Token.eLang, _Board.ItemId, _Board.OrdeId, Date, _Board.Qty, _Board.AddsLineId, _Board.AddsRowId, _Board.ExtraId,
                _Board.ExtraDept, _Board.ExtraSubDept, _Board.ExtraDesc, _Board.ExtraDuration, _Board.LimitStart, _Board.LimitEnd, _Board.SubItemId, null, Display );
        }

        /// <param name="Row"></param>
        /// <param name="Col"></param>
        /// <returns></returns>
        protected HtmlElement DivBoardCell( int Row, int Col )
        {
            // Grid cells have ids "divBoardCell;row;col", the same form OnCellClick and bt_Click
            // parse.
            return DocElement( String.Format( "divBoardCell;{0};{1}", Row, Col ) );
        }

        protected void OnEditActivityCloseClick( String Id )
        {
            // Cancelling the edit panel re-adds the snapshot that PopEdit removed, with its
            // original quantity, length and attributes, then redraws.
            _Board.AddMulti( _Removed.Row, _Removed.Col, _Removed.Qty, _Removed.Treat == null ? 0 : 
                _Removed.Treat.TreatId, ( _Removed.End - _Removed.Start ).TotalMinutes, (Int16)(_Removed.Therapist == null ? 0 :
                _Removed.Therapist.WorkerId), _Removed.Guest, _Removed.Remark, _Removed.GenderId, _Removed.Gender, _Removed.ActivityId);
            _Board.TimingsNo = -1;
            LoadBoard( );
        }

        /// <summary>
        /// When a cell has been selected, fill in a control with cell content
        /// </summary>
        /// <param name="Cell"><see cref="SpaCell"/> containing relevant panel iformation</param>
        /// <param name="Link">Id assotiated with cell (clicked at a activity,assotiated with it)</param>
        protected virtual void PopEdit( SpaCell Cell, Int64 Link )
        {
            // quantity
            DdlQuantity.SetAttribute( "disabled", "" );
            // The quantity control first gets a placeholder with a fixed label and value 0. Filled
            // cells replace it below.
            DepleteDdl( DdlQuantity, "הכל" );
            // Panel controls keep their cell in a rowcol attribute, "bla;row;col" or
            // "bla;row;col;link". The first part is never read, and RowCol and RowColLink pick the
            // rest.
            DdlQuantity.SetAttribute( "rowcol", String.Format( "bla;{0};{1};{2}", Cell.Row, Cell.Col, Link ) );
            // timings ending
            DdlTimeEnd.InnerHtml = String.Empty;
            DdlTimeEnd.SetAttribute( "rowcol", String.Format( "bla;{0};{1}", Cell.Row, Cell.Col ) );
            // treatments
            UlTreat.InnerHtml = String.Empty;
            UlTreat.SetAttribute( "selectedvalue", "0" );
            UlTreat.SetAttribute( "selectedstring", "" );
            UlTreat.SetAttribute( "rowcol", String.Format( "bla;{0};{1}", Cell.Row, Cell.Col ) );
            UlTreat.Style = "display:none";
            BtnEditTreat.Style = "display:none";
            SpanTreat.Style = "display:none";
            SpanTreat.InnerText = Translate( "select" );
            TreatsOpen = false;
            // workers
            UlWorker.InnerHtml = String.Empty;
            UlWorker.SetAttribute( "selectedvalue", "0" );
            UlWorker.SetAttribute( "selectedstring", "" );
            UlWorker.SetAttribute( "rowcol", String.Format( "bla;{0};{1}", Cell.Row, Cell.Col ) );
            UlWorker.Style = "display:none";
            BtnEditWorker.Style = "display:none";
            SpanWorker.Style = "display:none";
            SpanWorker.InnerText = Translate( "select" );
            WorkersOpen = false;
            // edit update button
            BtnEditUpdate.SetAttribute( "rowcol", String.Format( "bla;{0};{1};{2}", Cell.Row, Cell.Col, Link ) );
            // activity types
            UlActivity.InnerHtml = String.Empty;
            UlActivity.SetAttribute( "selectedvalue", "0" );
            UlActivity.SetAttribute( "selectedstring", "" );
            UlActivity.SetAttribute( "rowcol", String.Format( "bla;{0};{1}", Cell.Row, Cell.Col ) );
            UlActivity.Style = "display:none";
            BtnEditActivity.Style = "display:none";
            SpanActivity.Style = "display:none";
            SpanActivity.InnerText = Translate( "select" );
            ActivitiesOpen = false;
            // date
            SpanDate.InnerHtml = String.Empty;
            // guest & remark
            TxtGuest.SetAttribute( "value", String.Empty );
            TxtRemark.SetAttribute( "value", String.Empty );
            // time start
            DdlTimeStart.SetAttribute( "rowcol", String.Format( "bla;{0};{1};{2}", Cell.Row, Cell.Col, Link ) );
            DepleteDdl( DdlTimeStart, String.Empty );
            // Empty cells keep the reset controls. Only filled cells load their activity into the
            // panel.
            if( Cell.Filled )
            {
                // Filled type 7 cells show a quantity of "1" and disable the control, so
                // EditTiming always uses 1 for them.
                if ( Cell.Type == 7 )
                {
                    DepleteDdl( DdlQuantity, "1" );
                    DdlQuantity.SetAttribute( "disabled", "disabled" );
                }
                else
                {
                    // Other filled cells show their group's current size as the only quantity
                    // option.
                    var Qty = _Board.GroupQty( Link );
                    DdlQuantity.InnerHtml = String.Empty;
                    AddOption( DdlQuantity, Qty.ToString( ), Qty.ToString( ) );
                }
                if( Cell.Type == 3 || Cell.Type == 7 )
                {
                    SpanTreat.Style = "display:block";
                    BtnEditTreat.Style = "display:block";
                }
                if( Cell.Type == 7 || Cell.Type == 17 )
                {
                    BtnEditWorker.Style = "display:block";
                    SpanWorker.Style = "display:block";
                }
                
                SpanActivity.InnerText = Cell.Activity.Desc;
                // The activity's stored id is the cell's BoardId, which OnQuantityClick(Id) also
                // uses to look up the maximum quantity.
                UlActivity.SetAttribute( "selectedvalue", Cell.BoardId.ToString( ) );
                UlActivity.SetAttribute( "selectedstring", Cell.Activity.Desc );
                SpanActivity.Style = "display:block";
                BtnEditActivity.Style = "display:block";
                SpanDate.InnerHtml = Cell.Activity.ShortDateString;
                SpanDate.SetAttribute( "rawdate", Cell.Activity.Start.ToString( "ddMMyyyy" ) );
                SpanDate.SetAttribute( "rowcol", String.Format( "bla;{0};{1};{2}", Cell.Row, Cell.Col, Link ) );
                DdlTimeStart.InnerHtml = String.Empty;
                AddOption( DdlTimeStart, Cell.Activity.StartTimeAsString, Cell.Activity.StartTimeAsString );
                // The end control gets a single option built from the cell's end and its length in
                // minutes, in the same "HH:mm|minutes" form the fillers produce.
                var Duration = DailySpaBoard.Duration( Cell.End, Cell.End - Cell.Time );
                AddOption( DdlTimeEnd, String.Format( "{0}|{1}", Duration.HhMm, Duration.Value ), Duration.Desc );
                if( Cell.Type == 3 || Cell.Type == 7 )
                {
                    if( Cell.Activity.Treat != null )
                    {
                        Int64 TreatId = Cell.Activity.Treat.TreatId;
                        if( TreatId > 0 )
                        {
                            // A stored treatment description is shown when present; otherwise the
                            // board looks up the name by id.
                            SpanTreat.InnerText = 
                                String.IsNullOrEmpty( Cell.Activity.Treat.Desc) ? _Board.TreatmentName( TreatId ) : Cell.Activity.Treat.Desc ;
                            UlTreat.SetAttribute( "selectedvalue", TreatId.ToString( ) );
                            UlTreat.SetAttribute( "selectedstring", SpanTreat.InnerText );
                        }
                    }
                    if( Cell.Type == 7 )
                    {
                        if( Cell.Activity.Therapist != null )
                        {
                            Int16 TherapistId = Cell.Activity.Therapist.WorkerId;
                            if( TherapistId > 0 )
                            {
                                SpanWorker.InnerText =
                                    String.IsNullOrEmpty( Cell.Activity.Therapist.Name) ? _Board.WorkerName( TherapistId ) : Cell.Activity.Therapist.Name;
                                UlWorker.SetAttribute( "selectedvalue", TherapistId.ToString( ) );
                                UlWorker.SetAttribute( "selectedstring", SpanWorker.InnerText );
                            }
                        }
                    }
                }
                if( Cell.Type == 17 )
                {
                    if( Cell.Activity.Therapist != null )
                    {
                        Int16 TherapistId = Cell.Activity.Therapist.WorkerId;
                        if( TherapistId > 0 )
                        {
                            SpanWorker.InnerText =
                                String.IsNullOrEmpty( Cell.Activity.Therapist.Name) ? _Board.WorkerName( TherapistId ) : Cell.Activity.Therapist.Name;
                            UlWorker.SetAttribute( "selectedvalue", TherapistId.ToString( ) );
                            UlWorker.SetAttribute( "selectedstring", SpanWorker.InnerText );
                        }
                    }
                }
                TxtRemark.SetAttribute( "value", Cell.Activity.Remark == null ? String.Empty : Cell.Activity.Remark ) ;
                TxtGuest.SetAttribute( "value", Cell.Activity.Guest == null ? String.Empty : Cell.Activity.Guest );
            }
            // The panel is shown before the activity is removed. From here on, the board lacks the
            // edited activity until OK or Cancel adds a version back.
            DivEditActivity.Style = "display:block";
            // remember the timings for user may close the dialog
            _Removed = new Activity {
                ActivityId = Cell.Activity.ActivityId,
                AddsLineId = Cell.Activity.AddsLineId,
                AltCol = Cell.Activity.AltCol,
                AltRow = Cell.Activity.AltRow,
                Col = Cell.Activity.Col,
                Desc = Cell.Activity.Desc,
                End = Cell.Activity.End,
                Guest = Cell.Activity.Guest,
                Interval = Cell.Activity.Interval,
                Link = Cell.Activity.Link,
                Mine = Cell.Activity.Mine,
                Qty = Cell.Activity.Qty,
                Remark = Cell.Activity.Remark,
                Row = Cell.Activity.Row,
                Start = Cell.Activity.Start,
                Therapist = Cell.Activity.Therapist,
                Treat = Cell.Activity.Treat,
                GenderId = Cell.Activity.GenderId,
                Gender = Cell.Activity.Gender
            };
            // A linked group is removed as a whole, and its size becomes the quantity to restore.
            // A single cell is removed with a quantity of 1.
            if( _Removed.Link > 0 )
            {
                _Removed.Qty = _Board.Remove( _Removed.Link );
            }
            else
            {
                _Board.Remove( _Removed.Row, _Removed.Col );
                _Removed.Qty = 1;
            }
            _Board.TimingsNo = -1;
        }

        protected HtmlElement SpanWorker
        {
            get { return DocElement( "spnWorker" ); }
        }

        /// <summary>
        /// For rendering usage, see the prototype elsewhere
        /// </summary>
        /// <param name="Id"></param>
        public void OnMouseEnter( String Id )
        {
            // Any failure while marking the cells is swallowed, so a hover over an unexpected id
            // does nothing.
            try
            {
                SetCellsClass( Id, "ActvTimingMatrixCell_Enabled_Hover" );
            }
            catch
            {
            }
        }

        /// <summary>
        /// For rendering usage, see the prototype elsewhere
        /// </summary>
        /// <param name="Id"></param>
        public void OnMouseOut( String Id )
        {
            SetCellsClass( Id, "ActvTimingMatrixCell_Enabled" );
        }

        public void SetCellsClass( String Id, String Class )
        {
            // The id carries row, column and span. The class is applied to that many cells to the
            // left, starting at the column: row 2, column 6, span 3 marks columns 6, 5 and 4.
            var RowCol = Id.Split( ';' );
            var CoordRow = Convert.ToInt16( RowCol[1] );
            var CoordCol = Convert.ToInt16( RowCol[2] );
            var Span = Convert.ToInt16( RowCol[3] );
            for ( Int16 S=0; S<Span; S++ )
                DivBoardCell( CoordRow, CoordCol - S ).SetAttribute( "className", Class );
        }

        /// <summary>
        /// Render the title of cell when user mouse is on top of it
        /// </summary>
        /// <param name="Id">Encoded cell grid coordinators</param>
        public virtual void OnCellMouseEnter( String Id )
        {
            // The title is computed once and kept in the attribute, so later hovers over the same
            // cell skip the board lookup.
            if( !String.IsNullOrEmpty( DocElement( Id ).GetAttribute( "title" ) ) )
                return;
            var Splitted = RowCol( Id );
            var Row = Convert.ToInt16( Splitted.Item1 );
            var Col = Convert.ToInt16( Splitted.Item2 );
            DocElement( Id ).SetAttribute( "title", _Board.CellTitle( Row, Col ) );
        }

        /// <summary>
        /// Whether a drop-down is open is read from its edit button's image: a source containing
        /// "_UP" means open.
        /// </summary>
        protected Boolean TreatsOpen
        {
            get { return ListOpen( BtnEditTreat ); }
            set
            {
                if( value )
                {
                    OpenList( BtnEditTreat, true );
                    return;
                }
                OpenList( BtnEditTreat, false );
            }
        }

        protected Boolean WorkersOpen
        {
            get { return ListOpen( BtnEditWorker ); }
            set
            {
                if( value )
                {
                    OpenList( BtnEditWorker, true );
                    return;
                }
                OpenList( BtnEditWorker, false );
            }
        }

        protected Boolean ActivitiesOpen
        {
            get { return ListOpen( BtnEditActivity ); }
            set
            {
                if( value )
                {
                    OpenList( BtnEditActivity, true );
                    return;
                }
                OpenList( BtnEditActivity, false );
            }
        }

        /// <summary>
        /// Shared test behind TreatsOpen, WorkersOpen and ActivitiesOpen; it throws when the button
        /// is missing from the page.
        /// </summary>
        protected Boolean ListOpen( HtmlElement Btn )
        {
            return Btn.GetAttribute( "src" ).Contains( "_UP" );
        }

        protected void OpenList( HtmlElement Btn, Boolean Open )
        {
            String CurrentDirection = null;
            String NewDirection = null;
            if( Open )
            {
                CurrentDirection = "_Down";
                NewDirection = "_UP";
            }
            else
            {
                CurrentDirection = "_UP";
                NewDirection = "_Down";
            }
            Btn.SetAttribute( "src", ShowRecurrence.GetAttribute( "src" ).Replace( CurrentDirection, NewDirection ) );
        }

        /// <summary>
        /// When drag-on-drop starts, obtain source cell id
        /// </summary>
        /// <param name="Id">Array containing grid source coordinates</param>
        public void OnDragStart( String Id )
        {
            // Only the id is stored; it is parsed in OnDrop.
            try
            {
                _DragSource = Id;
            }
            catch
            {
                _DragSource = null;
            }
        }

        public virtual void OnDrop( String Id )
        {
            // Moves a dragged activity onto an empty cell. The source activity is taken off the
            // board first and either placed at the target or put back at the source, and every
            // failure is swallowed.
            try
            {
                var Splitted = Id.Split( ';' );
                var Row = Convert.ToInt16( Splitted[1] );
                var Col = Convert.ToInt16( Splitted[2] );
                var Cell = _Board[Row, Col];
                // activity cell clicked
                if( Cell.Filled && !Cell.Clickable )
                    return;
                // Dropping onto a filled cell does nothing; only empty targets accept the move.
                if( !Cell.Filled ) // user asked to add, rather than edit?
                {
                    // Type, length, treatment, worker, guest, remark and gender are all read from
                    // the source cell before it is removed.
                    Splitted = _DragSource.Split( ';' );
                    var SRow = Convert.ToInt16( Splitted[1] );
                    var SCol = Convert.ToInt16( Splitted[2] );
                    Cell = _Board[SRow, SCol];
                    var Type = Cell.Type;
                    var Duration = ( Cell.End - Cell.Time ).TotalMinutes;
                    long Treat = 0;
                    if( Cell.Activity.Treat != null )
                        Treat = Cell.Activity.Treat.TreatId;
                    Int16 Worker = 0;
                    if( Cell.Activity.Therapist != null )
                        Worker = Cell.Activity.Therapist.WorkerId;
                    String Guest = null;
                    String Remark = null;
                    Byte GenderId = 0;
                    String Gender = String.Empty;
                    if( Cell.Activity != null )
                    {
                        Guest = Cell.Activity.Guest;
                        Remark = Cell.Activity.Remark;
                        GenderId = Cell.Activity.GenderId;
                        Gender = Cell.Activity.Gender;
                    }
                    // A linked group moves as a whole with its size as quantity; a single cell
                    // moves with a quantity of 1.
                    Int16 Qty = 0;
                    if( Cell.Activity.Link > 0 )
                        Qty = _Board.Remove( Cell.Activity.Link );
                    else
                    {
                        _Board.Remove( SRow, SCol );
                        Qty = 1;
                    }
                    // Padd old one to here, deleting the other 
                    Cell = _Board[Row, Col];
                    // When the target cell's type differs from the source's, the activity returns
                    // to its source position and the board is redrawn.
                    if( Type != Cell.Type )
                    {
                        _Board.AddMulti( SRow, SCol, Qty, Treat, Duration, Worker, Guest, Remark, 
                            GenderId, Gender,0 );
                        _Board.TimingsNo = -1;
                        LoadBoard( );
                        return;
                    }
                    // For types 3 and 7, a treatment not offered by the target cell's department
                    // also sends the activity back to its source.
                    if( Cell.Type == 3 || Cell.Type == 7 )
                    {
                        if( Treat > 0 )
                        {
                            var Treatments = _Board.DeptTreatments( Cell.Dept ).Where( T => T.TreatId == Treat ).ToList( );
                            if( Treatments.Count == 0 )
                            {
                                _Board.AddMulti( SRow, SCol, Qty, Treat, Duration, Worker, Guest, Remark, 
                                    GenderId, Gender, 0 );
                                _Board.TimingsNo = -1;
                                LoadBoard( );
                                return;
                            }
                        }
                    }
                    // The target must offer the activity's exact length in minutes. A 45-minute
                    // activity dropped on a cell without a 45-minute option goes back.
                    var Durations = _Board.Durations( Row, Col ).Where( D => D.Value == Duration ).ToList( );
                    if( Durations.Count == 0 )
                    {
                        _Board.AddMulti( SRow, SCol, Qty, Treat, Duration, Worker, Guest, Remark, 
                            GenderId, Gender, 0 );
                        _Board.TimingsNo = -1;
                        LoadBoard( );
                        return;
                    }
                    // A worker who is not enabled for the treatment at the target's time is
                    // dropped, and the activity is placed with worker 0 instead of being refused.
                    if( ( Cell.Type == 3 || Cell.Type == 7 ) && ( Worker > 0 ) )
                    {
                        var Workers = _Board.Therapists( Treat, Cell.Time, Cell.Time.AddMinutes( Duration ) )
                        .Where( T => T.Enabled && T.WorkerId == Worker ).ToList( );
                        if( Workers.Count == 0 )
                            Worker = 0;
                    }
                    // The activity is placed at the target with its quantity and attributes, and
                    // the board is redrawn.
                    _Board.AddMulti( Row, Col, Qty, Treat, Duration, Worker, Guest, Remark, 
                        GenderId, Gender, 0 );
                    _Board.TimingsNo = -1;
                    LoadBoard( );

                }
            }
            catch
            {
            }
            finally
            {
                // The drag source is cleared whatever happened, so a later drop without a new drag
                // start fails inside the try and is ignored.
                _DragSource = null;
            }
        }

        /// <summary>
        /// A quantity change in the panel only needs the conflict marks recomputed.
        /// </summary>
        public void OnQuantChange()
        {
            CellConflicts();
        }

        public CMdb Local
        {
            get { return _Local; }
        }

        public CInfoToken Token
        {
            get { return _Token; }
        }

        public CDBInterface Data
        {
            get { return _Data; }
        }

        /// <summary>
        /// Builds a board for the opposite view on the same day with the current timings. It
        /// returns the board without assigning it to _Board, so the caller must install it.
        /// </summary>
        public DailySpaBoard Switch()
        {
            var Timings = _Board.SpaTimings;
            DailySpaBoard Board = null;

            // A board in workers view switches back to a plain DailySpaBoard carrying all timings.
            if ( _Board.WorkersView )
            {
                Board = new DailySpaBoard( _Data as BCDBInterface, (Int16)_Token.eLang, _Board.ItemId, _Board.OrdeId,
                    _Board.TimeStart.Date, _Board.Qty, _Board.AddsLineId, _Board.AddsRowId, _Board.ExtraId,
                    _Board.ExtraDept, _Board.ExtraSubDept, _Board.ExtraDesc, _Board.ExtraDuration, _Board.LimitStart,
                    _Board.LimitEnd, _Board.SubItemId, null, Display);
            }
            else
            {
                Board = new DailySpaBoardWorkers( _Data as BCDBInterface, (Int16)_Token.eLang, _Board.ItemId, _Board.OrdeId,
                    _Board.TimeStart.Date, _Board.Qty, _Board.AddsLineId, _Board.AddsRowId, _Board.ExtraId,
                    _Board.ExtraDept, _Board.ExtraSubDept, _Board.ExtraDesc, _Board.ExtraDuration, _Board.LimitStart,
                    _Board.LimitEnd, _Board.SubItemId, null, Display );
                // Switching to the workers view keeps only timings that have a worker with an id
                // above 0.
                Timings = Timings.Where( T => T.Therapist != null && T.Therapist.WorkerId > 0 ).ToList( );
            }
            Board.Timings = Timings;
            return Board;
        }

        /// <summary>
        /// False in this class, which decides the switch button's title in LoadBoard; a subclass
        /// can override it.
        /// </summary>
        public virtual Boolean WorkersView
        {
            get { return false; }
        }

        /// <summary>
        /// Current board; the reference changes whenever Move, auto scheduling or recurrence
        /// replaces the board.
        /// </summary>
        public DailySpaBoard Board
        {
            get { return _Board; }
        }

        public virtual void OnWorkerChange(String Id)
        {
        }
    }
}
