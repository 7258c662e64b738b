using System.IO;
using System.Text;

namespace EZMisc
{
    /// <summary>Reads a page or XSL template file (sTemplateFileName) as text for its callers to fill in.</summary>
    public class CHtmlTemplateParser
    {
        public string sTemplateFileName = "";

        /// <summary>The template's text; empty when the file is missing.</summary>
        public object GetParsedHtmlFile()
        {
            return File.Exists(sTemplateFileName) ? File.ReadAllText(sTemplateFileName, Encoding.UTF8) : "";
        }
    }
}
