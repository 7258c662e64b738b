/*
 * Turns a set of selection rows into an XML document. The Xml property copies each row's columns
 * into a DataTable whose cells hold the column objects. ToXml then writes that table under a
 * NewDataSet root with the caption, the token's language number, a Header of translated column
 * headers and a Section with one Line per row. Column names and order come from the first row
 * only.
 */
using System.Data;
using System.Xml;
using GalvaRix.CreditCard;


namespace GarbeZa.MyClasses
{
   /// <summary>
   /// Summary description for Selection
   /// </summary>
   public class Selection
   {
      private readonly ISelection _Selections;
      private readonly EZMisc.CInfoToken _Token;
      private string _sCaption = null;

      public Selection(ISelection Selections, EZMisc.CInfoToken Token)
      {
         _Selections = Selections;
         _Token = Token;
      }

      public XmlDocument Xml
      {
         get
         {
            DataTable dt = new DataTable("Table");
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            // Only the first row creates columns. Later rows must use the same names, since
            // assigning an unknown name throws, and a repeated name in the first row makes
            // Columns.Add throw.
            foreach (IRow r in _Selections.Rows)
            {
               foreach (IColumn c in r.Columns)
               {
                  dt.Columns.Add(c.Name, typeof(IColumn));
               }

               break;
            }

            foreach (IRow r in _Selections.Rows)
            {
               DataRow dr = dt.NewRow();
               foreach (IColumn c in r.Columns)
               {
                  // The cell holds the IColumn object itself, so ToXml can later read its Header
                  // and Html.
                  dr[c.Name] = c;
               }

               dt.Rows.Add(dr);
            }

            string xml = ToXml(ds);
            XmlDocument d = new XmlDocument();
            d.LoadXml(xml);
            return d;
         }
      }

      public string sCaption
      {
         get { return _sCaption; }
         set { _sCaption = value; }
      }

      /// <summary>
      /// The caption and language are always written. Header and Section are added only when the
      /// table has at least one row and one column; each Section cell holds its line index (the
      /// third row's cells hold iLine 2) and the column's Html as sValue.
      /// </summary>
      private string ToXml(DataSet ds)
      {
         XmlDocument xmlDoc = new XmlDocument();

         XmlDeclaration xmldecl;
         xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

         // Create the root element
         XmlElement root = xmlDoc.CreateElement("NewDataSet");
         // The document is still empty here, so the declaration becomes its first node and the
         // root follows it.
         xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
         xmlDoc.AppendChild(root);

         XmlElement elem = xmlDoc.CreateElement("sCaption");
         XmlText text = xmlDoc.CreateTextNode(sCaption);
         elem.AppendChild(text);
         root.AppendChild(elem);

         elem = xmlDoc.CreateElement("iLang");
         text = xmlDoc.CreateTextNode(((int)_Token.eLang).ToString());
         elem.AppendChild(text);
         root.AppendChild(elem);

         if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows != null && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns != null && ds.Tables[0].Columns.Count > 0)
         {
            XmlElement header = xmlDoc.CreateElement("Header");
            root.AppendChild(header);
            DataView dv = ds.Tables[0].DefaultView;
            foreach (DataColumn dc in dv.Table.Columns)
            {
               // Headers come from the first row's column objects and are translated through the
               // token's dictionary.
               IColumn c = (IColumn)dv[0][dc.ColumnName];

               XmlElement line = xmlDoc.CreateElement("Col");
               header.AppendChild(line);

               XmlElement data = xmlDoc.CreateElement("sValue");
               text = xmlDoc.CreateTextNode(_Token.Dictionary.Translate(c.Header, _Token.eLang));
               data.AppendChild(text);
               line.AppendChild(data);
            }

            XmlElement body = xmlDoc.CreateElement("Section");
            root.AppendChild(body);
            for (int iLine = 0; iLine < dv.Count; iLine++)
            {
               XmlElement line = xmlDoc.CreateElement("Line");
               body.AppendChild(line);

               foreach (DataColumn dc in dv.Table.Columns)
               {
                  XmlElement cell = xmlDoc.CreateElement("Col");
                  line.AppendChild(cell);

                  XmlElement data = xmlDoc.CreateElement("iLine");
                  text = xmlDoc.CreateTextNode(iLine.ToString());
                  data.AppendChild(text);
                  cell.AppendChild(data);
                  data = xmlDoc.CreateElement("sValue");
                  IColumn c = (IColumn)dv[iLine][dc.ColumnName];
                  text = xmlDoc.CreateTextNode(c.Html);
                  data.AppendChild(text);
                  cell.AppendChild(data);
               }
            }
         }


         return xmlDoc.OuterXml;
      }
   }
}
