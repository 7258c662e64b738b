/*
 * A card that also carries a read-only tender id, fixed when it is constructed.
 */
using System;
using EldeTro;

namespace GarbeZa.MyClasses
{
    public class TenderCard : CCard 
    {
        readonly Int16 _TenderId;
        public TenderCard(Int16 TenderId)
        {
            _TenderId = TenderId;
        }
        public Int16 TenderId
        {
            get
            {
                return _TenderId;
            }
        }
    }
}
