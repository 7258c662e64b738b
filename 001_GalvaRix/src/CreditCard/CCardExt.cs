/*
 * Presents a card as a row of display columns and renders each column's value as text or HTML.
 * CCardExt builds its column list once, in the order image, card number, expiry, obligo, clearing
 * date and reference. Each column captures the card's value at the moment it is built. Column
 * returns the value's ToString, DateColumn formats a date, and ImgColumn turns a card type into an
 * img tag.
 */
using System;
using System.Collections.Generic;
using EldeTro;

namespace GalvaRix.CreditCard
{
    public class CCardExt : CCard, IRow
    {
        private List<IColumn> _Columns;

        public List<IColumn> Columns
        {
            get
            {
                // The list is built only on first access, so later changes to the card's fields do
                // not reach the columns.
                if (_Columns == null)
                {
                    _Columns = new List<IColumn>();
                    _Columns.Add(Image);
                    _Columns.Add(CardNo);
                    _Columns.Add(Expiry);
                    _Columns.Add(Obligo);
                    _Columns.Add(ClearingDate);
                    _Columns.Add(Reference);
                }
                return _Columns;
            }
        }

        private IColumn CardNo
        {
            get { return new Column("CardNo", "c. card", sCardNoLastDigits); }
        }

        private IColumn Expiry
        {
            get { return new Column("Expiration", "expr", sExp); }
        }

        private IColumn Obligo
        {
            get { return new Column("Obligo", "frame", cAouthorization); }
        }

        private IColumn Image
        {
            get { return new ImgColumn("Image", "", iCardType); }
        }

        private IColumn ClearingDate
        {
            get { return new DateColumn("ClearingDate", "dtvalue", dtAouthorization); }
        }

        private IColumn Reference
        {
            get { return new Column("Reference", "Ref", sAouthorizationNo); }
        }
    }

    class Column : IColumn
    {
        protected readonly string _sName;
        protected readonly object _oColumn;
        protected readonly string _sHeader;

        public Column(string sName, string sHeader, object oColumn)
        {
            _sName = sName;
            _sHeader = sHeader;
            _oColumn = oColumn;
        }

        public string Name { get { return _sName; } }
        /// <summary>
        /// A null value throws here, since ToString is called on it.
        /// </summary>
        public virtual string Html { get { return _oColumn.ToString(); } }
        public string Header { get { return _sHeader; } }
    }

    class DateColumn : Column
    {
        public DateColumn(string sName, string sHeader, object oColumn) : base(sName, sHeader, oColumn) { }

        public override string Html
        {
            get
            {
                // The value must unbox as DateTime. The fixed sentinel date compared here renders
                // as an empty string; any other date uses the current culture's short date format.
                if ((DateTime)_oColumn == new DateTime(2001, 1, 1))
                    return string.Empty;
                return ((DateTime)_oColumn).ToShortDateString();
            }
        }
    }

    class ImgColumn : Column
    {
        public ImgColumn(string sName, string sHeader, object oColumn) : base(sName, sHeader, oColumn) { }

        public override string Html
        {
            get
            {
                string sHtml = "<img src='{0}'/>";
                // The value must unbox as Int16. The inner Format returns sHtml unchanged, so e.g.
                // VisaCal yields <img src='Images/Lorrelio/Visa.png'/>. Star, Cal and any unlisted
                // type all get the question-mark image.
                switch ((eCCType)(Int16)_oColumn)
                {
                    case eCCType.IsraCard:
                        return string.Format(string.Format("{0}", sHtml), "Images/Lorrelio/MasterCard.png");
                    case eCCType.VisaCal:
                        return string.Format(string.Format("{0}", sHtml), "Images/Lorrelio/Visa.png");
                    case eCCType.Dyners:
                        return string.Format(string.Format("{0}", sHtml), "Images/Lorrelio/Dyners.jpg");
                    case eCCType.AmericanExpress:
                        return string.Format(string.Format("{0}", sHtml), "Images/Lorrelio/Amex.png");
                    case eCCType.Star:
                        return string.Format(string.Format("{0}", sHtml), "Images/QuestionMark.png");
                    case eCCType.Cal:
                        return string.Format(string.Format("{0}", sHtml), "Images/QuestionMark.png");
                    default:
                        return string.Format(string.Format("{0}", sHtml), "Images/QuestionMark.png");
                }
            }
        }
    }
}
