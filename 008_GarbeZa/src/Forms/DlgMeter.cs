/*
 * Dialog that takes a previous and a new meter reading and shows their positive difference, which
 * the caller reads back through iQty. On Load, if no previous value was preset, it finds the
 * highest Adds line that is active and joined to an active reservation for the given item, extra
 * and room. The second semicolon-separated field of that line's sAdds text becomes the previous
 * reading. Pressing Enter in, or leaving, either box recomputes the difference through
 * CalcSetDiff. Preset values must be set before the form loads, because Load checks _sPrevValue.
 */
using System;
using System.Windows.Forms;
using EZMisc;
using EZdb;

namespace GarbeZa.Forms
{
    public partial class DlgMeter : Form
    {
        /// <summary>
        /// These hold only what the caller preset, while the getters return the live text box
        /// contents.
        /// </summary>
        private string _sPrevValue = "";
        private string _sNewValue = "";

        CInfoToken _Token;
        CMdb _mdb;
        Int16 _iItemId;
        Int16 _iRoomId;
        Int16 _iExtraId;

        /// <summary>
        /// The three ids are kept only for the previous-reading lookup in Load.
        /// </summary>
        public DlgMeter(CInfoToken a_Token, CMdb a_mdb, Int16 a_iItemId, Int16 a_iRoomId, Int16 a_iExtraId)
        {
            InitializeComponent();
            _mdb = a_mdb;
            _Token = a_Token;
            _iRoomId = a_iRoomId;
            _iItemId = a_iItemId;
            _iExtraId = a_iExtraId;
        }


        public String sPrevValue
        {
            set
            {
                _sPrevValue = value;
                txtPrevMeter.Text = _sPrevValue;

            }
            get
            {
                return (txtPrevMeter.Text);
            }
        }
        public String sNewValue
        {
            set
            {
                _sNewValue = value;
                txtNewMeter.Text = _sNewValue;
            }
            get
            {
                return (txtNewMeter.Text);
            }
        }

        public Int16 iQty
        {
            get
            {
                // An empty or non-numeric label, or a value outside Int16 range such as 40000,
                // throws and yields 0, so 0 means no usable difference.
                try
                {
                    return (Convert.ToInt16(lblDiff.Text));
                }
                catch
                {
                    return (Convert.ToInt16(0));
                }
            }
        }

        private void txtNewMeter_TextChanged(object sender, EventArgs e)
        {

        }


        private void DlgMeter_Load(object sender, EventArgs e)
        {
            btCancel.Text = _mdb.Translate(btCancel.Text, _Token.eLang);
            btOk.Text = _mdb.Translate(btOk.Text, _Token.eLang);
            lbl_0.Text = _mdb.Translate(lbl_0.Text, _Token.eLang);
            lbl_1.Text = _mdb.Translate(lbl_1.Text, _Token.eLang);

            lblRemark.Visible = false;

            // Only a missing preset triggers the database lookup. With a preset, the typed values
            // are used as they stand.
            if (_sPrevValue == "")
            {
                string sql = "SELECT MAX(A.iLineId) FROM Adds as A inner join Reservations as R on A.iItemId = R.iItemId and A.iReservationLineId = R.iLineId";
                sql = sql + " WHERE A.iItemId = @iItemId and A.iLineStatus = 1 and R.iLineStatus = 1 and A.iExtraId = @iExtraId and R.iRoomId = @iRoomId";

                // Each placeholder is replaced by the id's decimal text, e.g. an item id of 7
                // gives A.iItemId = 7.
                sql = sql.Replace("@iItemId", _iItemId.ToString());
                sql = sql.Replace("@iExtraId", _iExtraId.ToString());
                sql = sql.Replace("@iRoomId", _iRoomId.ToString());

                int iLineId = _mdb.ExecuteIntScalar(sql);

                // A result of zero or less is treated as no matching line, leaving the
                // previous-reading box empty.
                if (iLineId > 0)
                {
                    sql = "SELECT sAdds FROM Adds as A WHERE A.iItemId = @iItemId and A.iLineId = @iLineId";
                    sql = sql.Replace("@iItemId", _iItemId.ToString());
                    sql = sql.Replace("@iLineId", iLineId.ToString());

                    string sMeter = _mdb.ExecuteScaler(sql);

                    if (sMeter != null && sMeter.Length > 0)
                    {
                        // For example, "x;1520;y" puts 1520 in the box. Text without a semicolon
                        // has one field and changes nothing.
                        string[] s = sMeter.Split(Convert.ToChar(";"));
                        if (s.Length > 1)
                        {
                            txtPrevMeter.Text = s[1];
                            txtNewMeter.Focus(); 
                        }
                    }
                }
            }
            else
            {
                // With preset readings, the difference is shown as soon as the form opens.
                CalcSetDiff();
                txtPrevMeter.Focus();
            }

 
        }

        private void txtPrevMeter_TextChanged(object sender, EventArgs e)
        {

        }

        private void txtPrevMeter_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves on to the new reading and refreshes the difference.
            if (e.KeyCode == Keys.Return)
            {
                txtNewMeter.Focus();
                CalcSetDiff();
            }
        }

        private void txtNewMeter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // After the final reading is entered, focus goes to the Update button.
                CalcSetDiff();
                btOk.Focus();
            }
        }


        private void CalcSetDiff()
        {
            // -1 remains if either box fails to parse, so the label is cleared instead of showing
            // an error.
            int i = -1;

            try
            {
                i = Convert.ToInt32(txtNewMeter.Text) - Convert.ToInt32(txtPrevMeter.Text);
            }
            catch
            {
            }

            // For example, previous 1520 and new 1575 show 55. An equal or lower new reading
            // clears the label.
            if (i > 0)
            {
                lblDiff.Text = i.ToString();
            }
            else
            {
                lblDiff.Text = "";
            }
        }

        /// <summary>
        /// Leaving either box also recomputes, so changes made with Tab or the mouse keep the label
        /// current.
        /// </summary>
        private void txtNewMeter_Leave(object sender, EventArgs e)
        {
            CalcSetDiff();
        }

        private void txtPrevMeter_Leave(object sender, EventArgs e)
        {
            CalcSetDiff();
        }

    }
}
