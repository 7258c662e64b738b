using System;
using System.IO;
using EldeTro;
using EZdb;
using EZMisc;

namespace CalvoNix
{
    /// <summary>
    /// Gives the path of a report XSL in the language folder Token.sXmlXsl_Dir(eLang). A file not there yet
    /// is made from the program's own XmlXsl folder, translated to that language by CWasMisc.TranslateScript
    /// (as the HTML templates: $word$ and $Msg_n$ tokens, ~n language blocks, mirrored layout for a
    /// left-to-right language), so a shipped XSL uses '$' and '~' only in that sense.
    /// </summary>
    public static class XslFactory
    {
        public static string sShippedXslDir = Environment.CurrentDirectory + "\\XmlXsl\\";

        public static string XmlXslPath(CInfoToken Token, CMdb mdb, eLang_t eLang, string sXslName)
        {
            string sPath = Token.sXmlXsl_Dir(eLang) + sXslName;
            if (!File.Exists(sPath) && File.Exists(sShippedXslDir + sXslName))
            {
                Directory.CreateDirectory(Token.sXmlXsl_Dir(eLang));
                File.WriteAllText(sPath, CWasMisc.TranslateScript(File.ReadAllText(sShippedXslDir + sXslName), mdb, Token, eLang));
            }
            return sPath;
        }
    }
}
