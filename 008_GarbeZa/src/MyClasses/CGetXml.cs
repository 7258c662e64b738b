/*
 * Serializes the rows a DataView exposes, in the view's filter and sort order, into an
 * XmlDocument. The document has a NewDataSet root and one Table element per row. Each column
 * yields an element named after it, holding formatted text, and an i<Name>Len element holding that
 * text's length. Decimal columns also get an f<Name> element. GetXml wraps GetXML and returns the
 * document as a string.
 */
using System;
using EZdb;
using EldeTro;
using System.Windows.Forms;
using System.Data;

using System.Xml;

namespace GarbeZa.MyClasses
{
    public static class CGetXml
    {
        
        /// <summary>
        /// Returns the same document GetXML builds, serialized with OuterXml, which includes the
        /// declaration.
        /// </summary>
        public static string GetXml(DataView dv)
        {
            return GetXML(dv).OuterXml;
        }

        public static XmlDocument GetXML(DataView dv)
        {
            string s;

            XmlDocument xmlDocument = new XmlDocument();
            XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
                        
            XmlElement xmlElement, xRoot, xmlNode;
            XmlText xmlText;

            xRoot = xmlDocument.CreateElement("NewDataSet");            
            // DocumentElement is still null at this point, so the declaration is appended. Doing
            // this before adding the root keeps the declaration as the first node.
            xmlDocument.InsertBefore(xmlDeclaration, xmlDocument.DocumentElement);
            xmlDocument.AppendChild(xRoot);
            
            DataTable cTable = dv.Table;

            foreach (DataRowView Row in dv)
            {
                xmlNode = xmlDocument.CreateElement("Table");
                xRoot.AppendChild(xmlNode);

                // Column names become element names, so a column whose name is not a valid XML
                // name makes CreateElement throw XmlException.
                for (Int32 i = 0; i < cTable.Columns.Count; i++)
                {
                    // The match is on the type name's text, so any type whose full name contains
                    // DateTime takes this branch.
                    if (cTable.Columns[i].DataType.ToString().IndexOf("DateTime") > -1)
                    {
                        try
                        {
                            // Date and short time in the current culture. Values that cannot be
                            // converted, such as DBNull, keep their own text.
                            s = Convert.ToDateTime(Row[i]).ToShortDateString() + " " + Convert.ToDateTime(Row[i]).ToShortTimeString();
                        }
                        catch
                        {
                            s = Row[i].ToString();
                        }
                    }
                    else
                    {
                        // Decimals use N2: two decimals with group separators in the current
                        // culture, so 1234.5 gives 1,234.50 under en-US. The same text is written
                        // into f<Name> here and again into <Name> below.
                        if (cTable.Columns[i].DataType.ToString().IndexOf("Decimal") > -1)
                        {
                            try
                            {
                                s = Convert.ToDecimal(Row[i]).ToString("N2");
                            }
                            catch
                            {
                                s = Row[i].ToString();
                            }

                            xmlElement = xmlDocument.CreateElement("f" + cTable.Columns[i].ColumnName);
                            xmlText = xmlDocument.CreateTextNode(s);
                            xmlElement.AppendChild(xmlText);
                            xmlNode.AppendChild(xmlElement);
                        }
                        else
                        {
                            s = Row[i].ToString();
                        }
                    }

                    xmlElement = xmlDocument.CreateElement(cTable.Columns[i].ColumnName);
                    xmlText = xmlDocument.CreateTextNode(s);
                    xmlElement.AppendChild(xmlText);
                    xmlNode.AppendChild(xmlElement);


                    // This is the length of the text written just above, for example 8 for
                    // 1,234.50. A DBNull value gives an empty string, so its length is 0.
                    xmlElement = xmlDocument.CreateElement("i" + cTable.Columns[i].ColumnName + "Len");
                    xmlText = xmlDocument.CreateTextNode(s.Length.ToString());
                    xmlElement.AppendChild(xmlText);
                    xmlNode.AppendChild(xmlElement);
                }
            }

            return xmlDocument;
        }
        
        }
}
