/*
 * Builds the tooltip for a room-reservation cell as one section: reservation number, client or
 * client pair, phone, agent and remarks. Data, ItemId, LineId and Lang must be set before Get is
 * called. The order, reservation line, agent, WhoAmI data and the tooltip itself are private lazy
 * properties cached in fields. Their loading order follows their dependencies: the reservation
 * line comes first, then the order through it, then the agent through the order and WhoAmI.
 */
using System.Collections.Generic;
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Response;

namespace GalvaRix.ActivitiesBoard
{
    public class RoomCellToolTip
    {
        public BCDBInterface Data { get; set; }
        public short ItemId { get; set; }
        public int LineId { get; set; }
        public eLang_t Lang { get; set; }

        private bxOrders _Order;
        private bxReservations _Reservation;
        private bxAgents _Agent;
        private CWhoAmI _Who;
        private CellToolTip _ToolTip;



        /// <summary>
        /// The first read of Order triggers the reservation line lookup by LineId and then the
        /// order header lookup. Later reads reuse the cached objects.
        /// </summary>
        public CellToolTip Get()
        {
            int iClientId, iClientId2;
            string sMemo, sMemo2;
            short iAgentId;
            iClientId = Order.iClientId;
            iClientId2 = Reservation.iClientId;
            sMemo = Order.sRemark;
            sMemo2 = Order.sPrivateRemark;
            iAgentId = Order.iAgentId;

            CClientLight clClientLight2 = null;
            // A second client is taken from the reservation line when its client id is positive,
            // and read through CClientLight under the parent item.
            if (iClientId2 > 0)
            {
                clClientLight2 = new CClientLight(Who.iParentItemId, Data);
                clClientLight2.iClientId = iClientId2;
            } //if

            bxClientLight Client = Data.ClientLight(Who.iClientsItemId, iClientId);
            // With a second client, the name reads "main/second", e.g. "Cohen/Levi"; otherwise it
            // is only the order client's name.
            string sMainClient = clClientLight2 == null ? Client.sFullName : string.Format("{0}/{1}", Client.sFullName, clClientLight2.sFullName);
            string sTel1 = Client.sTel1;
            bool bIsVIP = Client.bVIP;

            CellToolTip_Section oSection = new CellToolTip_Section();
            ToolTip.Sections.Add(oSection);
            oSection.Lines = new List<CellToolTip_Line>();

            oSection.Lines.Add(new CellToolTip_Line() { Header = Data.Translate("ReservationNo", Lang), Value = Order.iOrderId.ToString() });
            // VIP clients get the translated "V.I.P" appended to the header; for others,
            // concatenating null adds nothing.
            oSection.Lines.Add(new CellToolTip_Line() { Header = Data.Translate("Client", Lang) + (bIsVIP ? Data.Translate("V.I.P", Lang) : null), Value = sMainClient });

            // When a second client exists, only that client's phone can appear, even if it is
            // empty and the main client has one.
            if (clClientLight2 != null)
            {
                if (!string.IsNullOrEmpty(clClientLight2.sTel1))
                {
                    oSection.Lines.Add(new CellToolTip_Line() { Header = Data.Translate("tel", Lang), Value = clClientLight2.sTel1 });
                }
            }
            else if (!string.IsNullOrEmpty(sTel1))
            {
                oSection.Lines.Add(new CellToolTip_Line() { Header = Data.Translate("tel", Lang), Value = sTel1 });
            }
            if (iAgentId > 0)
            {
                // The agent line shows the agent id as text unless the agent has a client record,
                // whose full name then replaces it.
                string sAgentName = iAgentId.ToString();
                int iAgentClientId = Agent.iClientId;
                if (iAgentClientId > 0)
                {
                    sAgentName = Data.ClientLight(Who.iClientsItemId, iAgentClientId).sFullName;
                }
                oSection.Lines.Add(new CellToolTip_Line() { Header = Data.Translate("Agent", Lang), Value = sAgentName });
            }
            // A "Remarks:" heading appears if either remark is present. Each remark is then shown
            // as its own header with an empty value.
            if (!string.IsNullOrEmpty(sMemo) || !string.IsNullOrEmpty(sMemo2))
            {
                oSection.Lines.Add(new CellToolTip_Line() { Header = string.Format("{0}:", Data.Translate("Remarks", Lang)), Value = string.Empty });
            }
            if (!string.IsNullOrEmpty(sMemo))
            {
                oSection.Lines.Add(new CellToolTip_Line() { Header = sMemo, Value = string.Empty });
            }
            if (!string.IsNullOrEmpty(sMemo2))
            {
                oSection.Lines.Add(new CellToolTip_Line() { Header = sMemo2, Value = string.Empty });
            }


            return ToolTip;
        }

        private bxOrders Order
        {
            get 
            {
                if (_Order == null)
                {
                    // The order is found through the reservation line's order id and line type, so
                    // Reservation loads first.
                    _Order = Data.ResHeader(ItemId, Reservation.iOrderId, Reservation.iLineType);
                } //if
                return _Order; 
            }
        }

        private bxReservations Reservation
        {
            get 
            {
                if (_Reservation == null)
                {
                    _Reservation = Data.ResLine(ItemId, LineId);
                } //if
                return _Reservation; 
            }
        }

        private bxAgents Agent
        {
            get 
            {
                if (_Agent == null)
                {
                    // The agent is read under WhoAmI's parent item using the order's agent id.
                    _Agent = Data.Agent(Who.iParentItemId, Order.iAgentId);
                } //if
                return _Agent; 
            }
        }

        private CWhoAmI Who
        {
            get 
            {
                if (_Who == null)
                {
                    _Who = Data.WhoAmI(ItemId);
                } //if
                return _Who; 
            }
        }

        private CellToolTip ToolTip
        {
            get 
            {
                if (_ToolTip == null)
                {
                    // The tooltip is created once per instance with an empty section list; Get
                    // adds its section to this cached object.
                    _ToolTip = new CellToolTip();
                    _ToolTip.Sections = new List<CellToolTip_Section>();
                } //if
                return _ToolTip; 
            }
        }
    }
}
