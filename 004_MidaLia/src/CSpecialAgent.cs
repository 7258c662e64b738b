using System;
using System.IO;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;

namespace MidaLia
{
    /// <summary>
    /// Lays out the data folder's XSL and CSS files from the program's own XmlXsl folder. The per-language
    /// XSL copies are made by XslFactory.XmlXslPath when first asked for; ClearXsls drops them (after a new
    /// version or a change of currency or date format) and puts back the two shipped style sheets.
    /// </summary>
    public static class CSpecialAgent
    {
        public static bool ClearXsls(CSettings Settings, CMdb mdb)
        {
            try
            {
                foreach (eLang_t eLang in Enum.GetValues(typeof(eLang_t)))
                {
                    string sDir = Settings.Token.sXmlXsl_Dir(eLang);
                    if (!Directory.Exists(sDir)) continue;
                    foreach (string sFile in Directory.GetFiles(sDir, "*.xsl")) File.Delete(sFile);
                }
                Directory.CreateDirectory(Settings.Token.sCssDir);
                if (File.Exists(XslFactory.sShippedXslDir + "hotel.css"))
                {
                    File.Copy(XslFactory.sShippedXslDir + "hotel.css", Settings.Token.sCssDir + "Hotel.css", true);
                    File.Copy(XslFactory.sShippedXslDir + "hotel_1.css", Settings.Token.sCssDir + "Hotel_1.css", true);
                }
                return true;
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CSpecialAgent.ClearXsls", ex);
                return false;
            }
        }

        /// <summary>
        /// ClearXsls, then the style sheet of the current language (Hotel_n.css, mirrored from hotel.css)
        /// and, with bAllXsls, every shipped XSL in the current language at once.
        /// </summary>
        public static bool TranslateXslCssFiles(CSettings Settings, CMdb mdb, bool bAllXsls)
        {
            CInfoToken Token = Settings.Token;
            if (!ClearXsls(Settings, mdb)) return false;
            try
            {
                string sCss = Token.sCssDir + "Hotel_" + Token.iLang + ".css";
                if (Token.eLang != eLang_t.Heb && !File.Exists(sCss) && File.Exists(XslFactory.sShippedXslDir + "hotel.css"))
                {
                    File.WriteAllText(sCss, CWasMisc.TranslateScript(File.ReadAllText(XslFactory.sShippedXslDir + "hotel.css"), mdb, Token, Token.eLang));
                }
                if (bAllXsls && Directory.Exists(XslFactory.sShippedXslDir))
                {
                    foreach (string sFile in Directory.GetFiles(XslFactory.sShippedXslDir, "*.xsl"))
                    {
                        XslFactory.XmlXslPath(Token, mdb, Token.eLang, Path.GetFileName(sFile));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CSpecialAgent.TranslateXslCssFiles", ex);
                return false;
            }
        }
    }
}
