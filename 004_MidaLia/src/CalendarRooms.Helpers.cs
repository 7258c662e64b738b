/*
 * Gives the rooms board form a lazily built calendar view dialog, a way to build image paths under
 * the configured images folder, and saving of the window's size and position when a resize ends.
 */
using GalvaRix.RoomsBoard;
using System.Drawing;
using System.Windows.Forms;
using MidaLia;
using EZdb;
using EldeTro;
using System;
using System.IO;

namespace MidaLia
{
    /// <summary>
    /// Rooms board
    /// </summary>
    public partial class CalendarRooms : Form, IDragCell, IChangeRoomStatus, IBrainUser, IBlockRoom, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        private EzCell CellOccTitle(EzCell Cell)
        {
            switch (_ePeriodMode)
            {
                case ePeriod_t.Daily:
                    
                    break;
                case ePeriod_t.Weekly:
                    break;
                case ePeriod_t.TwoWeeks:
                    break;
                case ePeriod_t.TimeLine:
                    break;
                case ePeriod_t.Year:
                    break;
            }
            return null;
        }

        #region Dialogs
        /// <summary>
        /// The ViewCal is created on first read and then reused, so setting it to null makes the
        /// next read build a new one.
        /// </summary>
        private ViewCal ViewCalendar
        {
            get { if (_View == null) { _View = new ViewCal();};  return _View; }
            set { _View = value; }
        }
        #endregion
        #region Util
        /// <summary>
        /// Path.Combine returns sFile unchanged when it is already a rooted path.
        /// </summary>
        private string ToImageSrc(string sFile)
        {
            return Path.Combine(_Settings.Token.sImagesDir, sFile);
        }

        #endregion


        private void CalendarRooms_ResizeEnd(object sender, EventArgs e)
        {
            // The value is saved under the form name plus "Size" as width, height, left and top,
            // for example "800,600,10,20".
            _mdb.SetParam(Name + "Size", Width.ToString() + "," + Height.ToString() + "," + Left.ToString() + "," + Top.ToString());
        }
    }
}
