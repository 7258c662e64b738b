/*
 * Validates an order upsert against the item's configured mandatory fields and returns the first
 * failure as an UpsertOrderResponse with a numeric Error code and a translated message, or Ok when
 * nothing is missing. Check reads a bitmask of required fields from the item parameters and
 * resolves the order's agent type. Both are computed on first use and cached in private fields, so
 * Request and Model must be set before Check and are not re-read afterwards. Fixed fields are
 * checked only for non-SmSupplier agents, while the three custom-field flags apply to any agent
 * once the mask is positive.
 */
using System;

namespace GalvaRix.Order
{
    public class MandatoryFields
    {
        /// <summary>
        /// -1 marks the mask as not yet loaded; the ResFrmMandatoryFields getter replaces it with 0
        /// or the parsed parameter on first read.
        /// </summary>
        private int _ResFrmMandatoryFields = -1;
        /// <summary>
        /// Null until AgentType is first read, then holds the resolved type for the life of this
        /// instance.
        /// </summary>
        private EldeTro.eAgentType_t? _AgentType;

        public RalteRia.Data.Request.UpsertOrderRequest Request { get; set; }
        public EzApi.Iface.IPreUpsertModel Model { get; set; }

        /// <summary>
        /// Returns on the first missing field, so the order of the checks decides which Error is
        /// reported when several are missing.
        /// </summary>
        public RalteRia.Data.Response.UpsertOrderResponse Check()
        {
            // A mask of 0, from a missing or empty item parameter, or any negative value skips
            // every check below, custom fields included, and the order passes.
            if (ResFrmMandatoryFields > 0)
            {
                    // SmSupplier agents bypass the fixed-field checks but still fall through to
                    // the custom-field checks.
                    if (AgentType != EldeTro.eAgentType_t.SmSupplier)
                    {
                        // Contact fields are required only when the order names a client; with
                        // only the Tel flag set, an order with a ClientId and an empty Model.Tel
                        // fails with Error 9 while an empty e-mail passes.
                        if (Request.Order.ClientId != null && (ResFrmMandatoryFields & (int)EldeTro.eResFrmFields.EMail) > 0 && string.IsNullOrEmpty(Model.EMail))
                        {
                            return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 8, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.Translate("EMail", Request.Lang)}" };
                        }
                        if (Request.Order.ClientId != null && (ResFrmMandatoryFields & (int)EldeTro.eResFrmFields.Tel) > 0 && string.IsNullOrEmpty(Model.Tel))
                        {
                            return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 9, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.Translate("Tel", Request.Lang)}" };
                        }
                        // The Tes_Additional flag governs the second phone number, reported as
                        // Error 10 with the Tel and Ad labels joined.
                        if (Request.Order.ClientId != null && (ResFrmMandatoryFields & (int)EldeTro.eResFrmFields.Tes_Additional) > 0 && string.IsNullOrEmpty(Model.Tel2))
                        {
                            return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 10, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.Translate("Tel", Request.Lang)} {Model.Translate("Ad", Request.Lang)}" };
                        }
                        if (Request.Order.ClientId != null && (ResFrmMandatoryFields & (int)EldeTro.eResFrmFields.Address) > 0 && string.IsNullOrEmpty(Model.Address))
                        {
                            return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 11, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.Translate("Address", Request.Lang)}" };
                        }
                        // Country is enforced regardless of ClientId, and only when PriceWithNoVat
                        // is explicitly true; null or false leaves a Country of 0 acceptable.
                        if ((ResFrmMandatoryFields & (int)EldeTro.eResFrmFields.Country) > 0)
                        {
                            if (Request.Order.PriceWithNoVat != null)
                            {
                                if (Request.Order.PriceWithNoVat == true && Model.Country == 0)
                                {
                                    return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 12, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.Translate("Country", Request.Lang)}" };

                                }
                            }
                        }
                        if (Request.Order.ClientId != null && (ResFrmMandatoryFields & (int)EldeTro.eResFrmFields.ID) > 0 && string.IsNullOrEmpty(Model.ID))
                        {
                            return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 13, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.Translate("id_passport", Request.Lang)}" };
                        }
                        // A null SalesSegment passes and only an explicit 0 counts as missing;
                        // AdvertiserId below follows the same rule.
                        if (Request.Order.SalesSegment != null && (ResFrmMandatoryFields & (int)EldeTro.eResFrmFields.SalesSegment) > 0)
                        {
                            if (Request.Order.SalesSegment == 0)
                            {
                                return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 14, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.Translate("SalesSegment", Request.Lang)}" };
                            }
                        }
                        if (Request.Order.AdvertiserId != null && (ResFrmMandatoryFields & (int)EldeTro.eResFrmFields.Advertiser) > 0)
                        {
                            if (Request.Order.AdvertiserId == 0)
                            {
                                return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 15, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.Translate("Advertisers", Request.Lang)}" };
                            }
                        }


                        // Board is required only when the order has at least one room; a null or
                        // empty Rooms list skips it.
                        if ((ResFrmMandatoryFields & (int)EldeTro.eResFrmFields.BoardBase) > 0)
                        {
                            if (Request.Order.Rooms != null && Request.Order.Rooms.Count > 0)
                            {
                                if (Request.Order.Board == null)
                                {
                                    return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 16, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.Translate("BoardBase", Request.Lang)}" };
                                }
                            }
                        }


                        // Applies only to new orders (OrderId 0) that carry no card; existing
                        // orders are never asked for a card here.
                        if (Request.Order.OrderId == 0 && (ResFrmMandatoryFields & (int)EldeTro.eResFrmFields.CCDetails) > 0 && string.IsNullOrEmpty(Request.Order.CCardAsString))
                        {
                            return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 17, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.Translate("credit card", Request.Lang)}" };
                        }
                    }

                    // These flags come from Model, not from the mask; the message label is the
                    // item's configured name for that custom field.
                    if (Model.MandatoryCustField_0)
                    {
                        return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 18, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.GetItemParam(Request.Order.ItemId, "CustField_Name_0")}" };
                    }

                    if (Model.MandatoryCustField_1)
                    {
                        return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 19, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.GetItemParam(Request.Order.ItemId, "CustField_Name_1")}" };
                    }

                    if (Model.MandatoryCustField_2)
                    {
                        return new RalteRia.Data.Response.UpsertOrderResponse { Ok = false, Error = 20, Message = $"{Model.Translate("mandatory", Request.Lang)} - {Model.GetItemParam(Request.Order.ItemId, "CustField_Name_2")}" };
                    }
            }

            return new RalteRia.Data.Response.UpsertOrderResponse { Ok = true };
        }

        /// <summary>
        /// Parses the item parameter iResFrmMandatoryFields into an int bitmask that Check tests
        /// with &amp; against eResFrmFields flags. Empty or missing text gives 0, and non-numeric
        /// text makes Convert.ToInt32 throw a FormatException on first read.
        /// </summary>
        private int ResFrmMandatoryFields
        {
            get
            {
                if (_ResFrmMandatoryFields == -1)
                {
                    _ResFrmMandatoryFields = 0;
                    string sResFrmMandatoryFields = Model.GetItemParam(Request.Order.ItemId, "iResFrmMandatoryFields");
                    if (!string.IsNullOrEmpty(sResFrmMandatoryFields))
                    {
                        _ResFrmMandatoryFields = Convert.ToInt32(sResFrmMandatoryFields);
                    }
                }
                return _ResFrmMandatoryFields;
            }
        }

        /// <summary>
        /// Resolves the agent's type through Model.AgentType on the parent item and caches it; an
        /// order without an AgentId resolves to none, so all fixed-field checks apply.
        /// </summary>
        private EldeTro.eAgentType_t AgentType
        {
            get
            {
                if(_AgentType == null)
                {
                    _AgentType = EldeTro.eAgentType_t.none;
                    if (Request.Order.AgentId != null)
                    {
                        _AgentType = (EldeTro.eAgentType_t)Convert.ToInt16(Model.AgentType(Model.ParentItmId, Request.Order.AgentId.Value));
                    }
                }
                return _AgentType.Value;
            }
        }
    }
}
