/*
 * Flat client record held as public fields: contact details, billing and delivery addresses,
 * status flags, reservation counts and creation details.
 */
using System;

namespace RalteRia.Data.Response
{
    public class EzClientDetails
    {
        public short iItemId;
        public int iClientId;
        public string sFullName;
        public string sAddress; //Billing Address
        public string sEmailAdd;
        public string sTel1;
        public string sTel2;
        public string sFax;
        public string sRemark;
        /// <summary>
        /// The DateTime fields are not nullable, so an unset birth, marriage or last-reservation
        /// date reads as DateTime.MinValue.
        /// </summary>
        public DateTime dtBirth;
        public bool bVIP;
        public bool bBlackList;
        public bool bActive;
        public bool bNoNewsLetter;
        public DateTime dtMarriage;
        public DateTime dtLastReservation;
        /// <summary>
        /// Reservation and cancellation totals are plain stored counts. Nothing in this class
        /// updates them.
        /// </summary>
        public int iReservations;
        public int iCancelations;
        public string sRemark2;
        public bool bNoVat;
        public short iLang;
        public string sAddress2; //Delivery Address
        public string sZipCode;
        public string sID;
        public short iCountryId;
        public short iStatus;
        public string sHashClientId;
        public string sJob;
        public short iCreatedBy;
        public DateTime dtCreated;
        public int iFlag;
        public string sCarPlateNo;
    }
}
