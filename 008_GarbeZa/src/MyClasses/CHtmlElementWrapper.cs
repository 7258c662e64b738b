/*
 * Wraps elements of a WinForms WebBrowser page so form code can read and write them by id.
 * CArrayHtmlElement hands out one wrapper per index and picks the subclass from its element type,
 * while CGuiElement provides the id lookup and null-tolerant attribute access that the subclasses
 * use for Value and PrevValue. A wrapper holds only the browser and the id, so the element is
 * looked up again on every access.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarbeZa.MyClasses
{
    class CHtmlInterface
    {
    }

	public class CArrayHtmlElement
	{
		private System.Windows.Forms.WebBrowser webBrowser1;
		private string _sElementName;

		/// <summary>
		/// Wrappers cached by index, created on the first read or supplied through the setter.
		/// </summary>
		Dictionary<int, CGuiElement> lst = new Dictionary<int, CGuiElement>();

		private eHtmlElementType_t _eHtmlElementType;

		public CArrayHtmlElement(WebBrowser webBrowser, string sElementBaseName, eHtmlElementType_t eHtmlElementType)
		{
			webBrowser1 = webBrowser;
			_sElementName = sElementBaseName;
			_eHtmlElementType = eHtmlElementType;
		}
		public CArrayHtmlElement()
		{
		}
		/// <summary>
		/// The first read of an index creates a wrapper whose id is the base name, ";" and the
		/// index, e.g. base "Row" and index 3 give "Row;3"; later reads return that same instance.
		/// The setter replaces the cached wrapper.
		/// </summary>
		public CGuiElement this[int iIndex]
		{
			get
			{
				if (!lst.ContainsKey(iIndex))
				{

					CGuiElement _HtmlElementWrapper;
					switch (_eHtmlElementType)
					{
						case eHtmlElementType_t.ddl:
							_HtmlElementWrapper = new CHtmlElement_DDL(webBrowser1, _sElementName + ";" + iIndex.ToString());
							break;
						case eHtmlElementType_t.ChkBox:
							_HtmlElementWrapper = new CHtmlElement_CheckBox(webBrowser1, _sElementName + ";" + iIndex.ToString());
							break;
						case eHtmlElementType_t.ClrBtn:
							_HtmlElementWrapper = new CHtmlElement_ClrButton(webBrowser1, _sElementName + ";" + iIndex.ToString());
							break;
						default:
							_HtmlElementWrapper = new CGuiElement_Generic(webBrowser1, _sElementName + ";" + iIndex.ToString());
							break;
					}

					lst.Add(iIndex, _HtmlElementWrapper);
				}
				return lst[iIndex];
			}
			set
			{
				if (lst.ContainsKey(iIndex))
				{
					lst[iIndex] = value;
				}
				else
				{
					lst.Add(iIndex, value);
				}
			}
		}
	}

	public abstract class CGuiElement
	{

		protected System.Windows.Forms.WebBrowser webBrowser1;
		protected string _sId;

		public CGuiElement(WebBrowser webBrowser, string sId)
		{
			webBrowser1 = webBrowser;
			_sId = sId;
		}
		public CGuiElement()
		{
		}
		/// <summary>
		/// Looked up on every access, so a reloaded document is picked up, and an id with no
		/// element gives null.
		/// </summary>
		protected System.Windows.Forms.HtmlElement el
		{
			get
			{
				return webBrowser1.Document.GetElementById(_sId);
			}
		}
		public string sId
		{
			get
			{
				return _sId;
			}
		}
		/// <summary>
		/// Does nothing when no element has the id; GetAttr returns an empty string in that case.
		/// </summary>
		protected void SetAttr(string sAttr, string sValue)
		{
			if (el != null)
			{
				el.SetAttribute(sAttr, sValue);
			}
		}
		protected string GetAttr(string sAttr)
		{
			if (el != null)
			{
				return el.GetAttribute(sAttr);
			}
			return "";
		}
		public bool Disabled
		{
			set
			{
				if (el != null)
				{
					el.SetAttribute("disabled", value ? "disabled" : "");
				}
			}
		}
		public abstract string Value { get; set; }
		public abstract string PrevValue { get; set; }

	}

	public class CGuiElement_Generic : CGuiElement
	{

		public CGuiElement_Generic(WebBrowser webBrowser, string sId)
		{
			webBrowser1 = webBrowser;
			_sId = sId;
		}
		public CGuiElement_Generic()
		{
		}
		public override string Value
		{
			get
			{
				return GetAttr("value");
			}
			set
			{
				SetAttr("value", value);
			}
		}
		public override string PrevValue
		{
			get
			{

				return GetAttr("PrevValue");
			}
			set
			{
				SetAttr("PrevValue", value);
			}
		}

	}

	public class CHtmlElement_DDL : CGuiElement
	{

		public CHtmlElement_DDL(WebBrowser webBrowser, string sId)
		{
			webBrowser1 = webBrowser;
			_sId = sId;
		}
		public override string Value
		{
			get
			{
				return GetAttr("value");
			}
			set
			{
				SetAttr("value", value);
			}
		}
		public override string PrevValue
		{
			get
			{

				return GetAttr("PrevValue");
			}
			set
			{
				SetAttr("PrevValue", value);
			}
		}
		/// <summary>
		/// Clear and AddOption call page script functions with the element's id, so the element
		/// must exist because its Id is read first.
		/// </summary>
		public void Clear()
		{

			webBrowser1.Document.InvokeScript("DdlClear", new string[] { el.Id });
		}
		public void AddOption(string sDesc, string sKey)
		{
			webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id, sDesc, sKey });
		}
	}
	public class CHtmlElement_CheckBox : CGuiElement
	{

		public CHtmlElement_CheckBox(WebBrowser webBrowser, string sId)
		{
			webBrowser1 = webBrowser;
			_sId = sId;
		}

		/// <summary>
		/// Goes through Value, so it reads and writes the "checked" attribute as "True" or "False".
		/// </summary>
		public bool Checked
		{
			get { return Convert.ToBoolean(this.Value); }
			set
			{
				this.Value = value.ToString();
			}
		}
		public override string Value
		{
			get
			{
				// A "1" checked attribute also reads as checked.
				return (this.GetAttr("checked") == bool.TrueString || this.GetAttr("checked") == "1") ? bool.TrueString : bool.FalseString;

			}
			set
			{
				// Both "True" and "1" check the box; any other value, including lower-case "true",
				// unchecks it.
				var isChecked = (value == bool.TrueString || value == "1");
				SetAttr("checked", (isChecked) ? "checked" : "");
			}
		}
		public override string PrevValue
		{
			get
			{
				return (this.GetAttr("PrevValue") == bool.TrueString || this.GetAttr("PrevValue") == "1") ? bool.TrueString : bool.FalseString;
			}
			set
			{
				var isChecked = (value == bool.TrueString || value == "1");
				// PrevValue is always stored as "True" or "False".
				SetAttr("PrevValue", (isChecked).ToString());
			}
		}
	}
	public class CHtmlElement_ClrButton : CGuiElement
	{

		public CHtmlElement_ClrButton(WebBrowser webBrowser, string sId)
		{
			webBrowser1 = webBrowser;
			_sId = sId;
		}
		public override string Value
		{
			get
			{
				return GetAttr("value");
			}
			set
			{
				SetAttr("value", value);
				if (el != null)
				{
					// The inline style is replaced as a whole, so the button shows the colour
					// given as its value, e.g. "red" gives "background-color:red".
					el.Style = "background-color:" + value;
				}
			}
		}
		public override string PrevValue
		{
			get
			{

				return GetAttr("PrevValue");
			}
			set
			{
				SetAttr("PrevValue", value);
			}
		}

	}
}
