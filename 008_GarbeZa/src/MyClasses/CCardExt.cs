/*
 * Exposes a card as a table row. CCardExt builds a fixed list of six column objects from the
 * card's members, and each column turns its value into display text through Html. Column prints
 * the value's ToString. DateColumn prints a short date, or nothing for one sentinel value.
 * ImgColumn turns a card-type number into an img tag.
 */
using EldeTro;
using System;
using System.Collections.Generic;

namespace GarbeZa.MyClasses
{
    public class CCardExt:CCard,IRow 
    {
        /// <summary>
        /// Cache for Columns; it stays null until Columns is first read.
        /// </summary>
        List<IColumn> _Columns;
        
        public List<IColumn> Columns
        {
            get
            {
                // The list is built on first access and then reused. Each column keeps the value
                // its card member returned at that moment, and later reads of Columns do not read
                // the card again. The order of the Add calls is the order of the list: image,
                // number, expiry, obligo, clearing date, reference.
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
        IColumn CardNo
        {
            get
            {
                return new Column("CardNo", "c. card", sCardNoLastDigits);
            }
        }
        IColumn Expiry
        {
            get
            {
                return new Column("Expiration", "expr", sExp);
            }
        }
        IColumn Obligo
        {
            get
            {
                return new Column("Obligo", "frame", cAouthorization);
            }
        }
        IColumn Image
        {
            get
            {
                return new ImgColumn("Image", "", iCardType);
            }
        }
        IColumn ClearingDate
        {
            get
            {
                return new DateColumn("ClearingDate", "dtvalue", dtAouthorization);
            }
        }
        IColumn Reference
        {
            get
            {
                    return new Column("Reference", "Ref", sAouthorizationNo);
            }
        }
        
    }
    /// <summary>
    /// Name and Header are returned exactly as given to the constructor. Html is the only member
    /// the subclasses override.
    /// </summary>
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
        public string Name
        {
            get
            {
                return _sName;
            }
        }
        public virtual string Html
        {
            get
            {
                // A null value throws NullReferenceException here.
                return _oColumn.ToString();
            }
        }
        public string Header
        {
            get 
            {
                return _sHeader;
            }
        }
    }
    class DateColumn : Column
    {
        public DateColumn(string sName, string sHeader, object oColumn):base(sName, sHeader, oColumn)
        {        
        }
        public override string Html
        {
            get
            {
                // The stored value must be a boxed DateTime, or the casts throw
                // InvalidCastException. When it equals this fixed sentinel it renders as an empty
                // string. Any other date renders with the current culture's short date pattern,
                // and the time part is dropped.
                DateTime dt = new DateTime(2001, 1, 1);
                if ((DateTime)_oColumn == dt)
                    return String.Empty;
                else
                    return ((DateTime)_oColumn).ToShortDateString();
            }
        }
    }
    class ImgColumn : Column
    {
        public ImgColumn(string sName, string sHeader, object oColumn):base(sName, sHeader, oColumn)
        {
        }

        public override string Html
        {
            get
            {
                string sHtmlTag = "<img src='{0}'/>";
                // Unboxing through Int16 means the stored value must be a boxed Int16, otherwise
                // InvalidCastException is thrown. The inner Format returns the tag unchanged, and
                // the outer one puts the image path into src. JCB, LeumiCard and any value not
                // listed all get the question-mark image.
                switch ((CCreditCard.eCCType)(Int16)_oColumn)
                {
                    case CCreditCard.eCCType.IsraCard: return string.Format(string.Format("{0}", sHtmlTag), "Images/Lorrelio/MasterCard.png");
                    case CCreditCard.eCCType.VisaCal: return string.Format(string.Format("{0}", sHtmlTag), "Images/Lorrelio/Visa.png");
                    case CCreditCard.eCCType.Dyners: return string.Format(string.Format("{0}", sHtmlTag), "Images/Lorrelio/Dyners.jpg");
                    case CCreditCard.eCCType.AmericanExpress: return string.Format(string.Format("{0}", sHtmlTag), "Images/Lorrelio/Amex.png");
                    case CCreditCard.eCCType.JCB: return string.Format(string.Format("{0}", sHtmlTag), "Images/QuestionMark.png");
                    case CCreditCard.eCCType.LeumiCard: return string.Format(string.Format("{0}", sHtmlTag), "Images/QuestionMark.png");
                    default: return string.Format(string.Format("{0}", sHtmlTag), "Images/QuestionMark.png");
                }
            }
        }
    }
}
