/*
 * Models a survey as a tree of questions and answers, and encodes and decodes survey PDF file
 * names. SurveyContainer wraps a Survey with an item, version and type, and can render it to a
 * string through EzSerializer. PdfFileNaming packs an index, a description, first and last names,
 * and an optional survey id and version into a tilde-separated name ending in .pdf, and splits
 * such a name back into its fields on demand.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;
using EldeTro;
using RalteRia.Data;
using RalteRia.Data.Entity;

namespace GalvaRix.Survey
{
    public class SurveyContainer
    {
        public short ItemId { get; set; }
        public byte Version { get; set; }
        public byte Type { get; set; }
        public Survey Survey { get; set; }

        public void Save()
        {
        }

        public void Create()
        {
        }

        private string Xml
        {
            get 
            {
                // Hands the whole Survey, with its nested questions, to EzSerializer on every
                // read; the result is not cached.
                EzSerializer<Survey> P = new EzSerializer<Survey>();
                return P.Serialize(this.Survey);
            }
        }        
    }

    public class Survey
    {
        /// <summary>
        /// Desc, ItemId, Id and Ver carry XmlIgnore, so XmlSerializer leaves them out of its
        /// output.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Desc { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public short ItemId { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public short Id { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public short Ver { get; set; }
        
        public List<Question> Questions { get; set; }
        public bool IdNumber { get; set; }
        public bool Phone { get; set; }
        public bool Bdate { get; set; }
        public bool Mail { get; set; }
        public bool Address { get; set; }
    }

    public class Question
    {
        public string Text { get; set; }
        public List<Answer> Answers { get; set; }
        public byte Type { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public string Level { get; set; }
        public string Nmbering { get; set; }
    }

    public class Answer
    {
        public string Value { get; set; }
        /// <summary>
        /// Each answer can hold its own Questions, so follow-up questions nest to any depth.
        /// </summary>
        public List<Question> Questions { get; set; }
    }

    /// <summary>
    /// Fields use -1 or an empty string to mean unset; a getter that finds its field unset parses
    /// FileName, and Set fills every field at once.
    /// </summary>
    public class PdfFileNaming
    {
        private int _Index = -1;
        private string _Desc;
        private string _FName;
        private string _LName;
        private static char[] _InvalidChars;
        private short _SurveyId = -1;
        private short _Ver = -1;
        private string _FileName;
        private string _AsReadable;
        

        public int Index
        {
            get
            {
                if (this._Index == -1 && !string.IsNullOrEmpty(this.FileName))
                    this.Set();

                return this._Index;
            }
            set { this._Index = value; }
        }
        public string Desc
        {
            get
            {
                if (string.IsNullOrEmpty(this._Desc) && !string.IsNullOrEmpty(this.FileName))
                    this.Set();

                return this._Desc;
            }
            set { this._Desc = value; }
        }
        public string FName
        {
            get
            {
                if (string.IsNullOrEmpty(this._FName) && !string.IsNullOrEmpty(this.FileName))
                    this.Set();
                
                return this._FName;
            }
            set { this._FName = value; }
        }
        public string LName
        {
            get
            {
                if (string.IsNullOrEmpty(this._LName) && !string.IsNullOrEmpty(this.FileName))
                    this.Set();
                
                return this._LName;
            }
            set { this._LName = value; }
        }
        public static char[] InvalidChars
        {
            get
            {
                // '~' separates the parts of a name and AsReadable turns '_' into a space, so
                // neither can appear literally inside a part.
                if (PdfFileNaming._InvalidChars == null)
                    PdfFileNaming._InvalidChars = new char[2] { '~', '_' };

                return PdfFileNaming._InvalidChars;
            }
        }
        public string FileName
        {
            get
            {
                if (string.IsNullOrEmpty(this._FileName))
                {
                    // The name is composed once from the fields and then cached: Index 3, Desc X,
                    // FName A, LName B, SurveyId 12 and an unset Ver give 3~X~A~B~12.pdf. Setting
                    // a field later does not change the name until FileName is set to null or
                    // empty.
                    this._FileName = string.Format("{0}~{1}~{2}~{3}", this._Index, this._Desc, this._FName, this._LName);
                    if (this._SurveyId > -1)
                        this._FileName = string.Format("{0}~{1}", this._FileName, this._SurveyId);
                    if (this._Ver > -1)
                        this._FileName = string.Format("{0}~{1}", this._FileName, this._Ver);
                    this._FileName = string.Format("{0}.pdf", this._FileName);
                }
                return this._FileName;
            }
            set { this._FileName = value; }
        }
        public short SurveyId
        {
            get
            {
                if (this._SurveyId == -1 && !string.IsNullOrEmpty(this.FileName))
                    this.Set();
                return this._SurveyId;
            }
            set { this._SurveyId = value; }
        }
        public short Ver
        {
            get
            {
                if (this._Ver == -1 && !string.IsNullOrEmpty(this.FileName))
                    this.Set();
                return this._Ver;
            }
            set { this._Ver = value; }
        }
        public string AsReadable
        {
            get
            {
                if (string.IsNullOrEmpty(this._AsReadable))
                {
                    // Splits the full name, suffix included, and joins parts 1 to 3 with
                    // underscores turned into spaces: 3~X~A_C~B~12.pdf reads as X A C B.
                    string[] strArray = this.FileName.Split('~');
                    this._AsReadable = string.Format("{0} {1} {2}", strArray[1].Replace("_", " "), strArray[2].Replace("_", " "), strArray[3].Replace("_", " "));
                }
                return this._AsReadable;
            }
        }
        /// <summary>
        /// Needs at least four "~" parts or it throws; the ".pdf" suffix is removed before the
        /// parts are read.
        /// </summary>
        private void Set()
        {
            // Reading FileName here composes it from the current fields if none was set.
            string[] strArray = (this.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? this.FileName.Substring(0, this.FileName.Length - 4) : this.FileName).Split('~');
            // Values go through the setters, so after one parse every later getter finds its field
            // filled; a non-numeric first part makes Convert.ToInt32 throw FormatException.
            this.Index = Convert.ToInt32(strArray[0]);
            this.Desc = strArray[1];
            this.FName = strArray[2];
            this.LName = strArray[3];
            // The fifth and sixth parts are optional: with only four, SurveyId and Ver stay -1,
            // and short.Parse throws on a non-numeric one.
            if (strArray.Length > 4)
                this.SurveyId = short.Parse(strArray[4]);
            if (strArray.Length <= 5)
                return;
            this.Ver = short.Parse(strArray[5]);
        }
    }
}
