using System;

namespace EldeTro.ExtensionMethods
{
    /// <summary>
    /// Extension forms of EldeTro helpers.
    /// </summary>
    public static class EzExtensions
    {
        /// <summary>
        /// The amount rounded to 2 decimal places (banker's rounding, as Math.Round).
        /// </summary>
        public static decimal Round2(this decimal cValue)
        {
            return Math.Round(cValue, 2);
        }

        /// <summary>The value as a short (Convert.ToInt16: rounded, an overflow throws).</summary>
        public static short To_Int16(this int iValue)
        {
            return Convert.ToInt16(iValue);
        }

        public static short To_Int16(this decimal cValue)
        {
            return Convert.ToInt16(cValue);
        }

        /// <summary>
        /// The text escaped for an XML element, as CStr.ParseXmlCompitible.
        /// </summary>
        public static string ParseXmlCompitible(this string sInput)
        {
            return CStr.ParseXmlCompitible(sInput);
        }
    }
}
