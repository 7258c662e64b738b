/*
 * Describes how a login turned out, using ten independent booleans. The static About properties
 * return ready-made values in which exactly one of those booleans is set. All the others stay
 * false, so a caller can test the single field that matters.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class LoginAbout
    {
        public bool NotAuthorized { get; set; }
        public bool NeedItemId { get; set; }
        public bool LoginAsClerk { get; set; }
        public bool ClerkLoginDisabled { get; set; }
        public bool IpNotAuthorized { get; set; }
        public bool AsHelpDesk { get; set; }
        public bool AsThirdParty { get; set; }
        public bool AsUser { get; set; }
        public bool Internal { get; set; }
        public bool NoLicense { get; set; }

        /// <summary>
        /// Each of these getters builds a new object on every read. A caller may therefore change
        /// the object it receives without affecting later callers. Comparing two results with ==
        /// compares references, so it is false even when both objects have the same flag set.
        /// </summary>
        public static LoginAbout AboutNotAuthorized { get { return new LoginAbout() { NotAuthorized = true }; } }
        public static LoginAbout AboutNeedItemId { get { return new LoginAbout() { NeedItemId = true }; } }
        public static LoginAbout AboutLoginAsClerk { get { return new LoginAbout() { LoginAsClerk = true }; } }
        public static LoginAbout AboutClerkLoginDisabled { get { return new LoginAbout() { ClerkLoginDisabled = true }; } }
        public static LoginAbout AboutIpNotAuthorized { get { return new LoginAbout() { IpNotAuthorized = true }; } }
        public static LoginAbout AboutAsHelpDesk { get { return new LoginAbout() { AsHelpDesk = true }; } }
        public static LoginAbout AboutAsThirdParty { get { return new LoginAbout() { AsThirdParty = true }; } }
        public static LoginAbout AboutAsUser { get { return new LoginAbout() { AsUser = true }; } }
        public static LoginAbout AboutInternal { get { return new LoginAbout() { Internal = true }; } }
        public static LoginAbout AboutNoLicense { get { return new LoginAbout() { NoLicense = true }; } }
    }
}
