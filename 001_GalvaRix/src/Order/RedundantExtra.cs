/*
 * Wraps an ExtraPrice and exposes bit 7 (value 128) of its Flag as the DynamicInventory switch.
 */
using System;

using RalteRia.Data.Entity;
using RalteRia.Data.Request;
using RalteRia.Data.Types;
using EzApi.Iface;
using RalteRia.Data.Response;

namespace GalvaRix.Order
{
    public class RedundantExtra
    {
        readonly ExtraPrice _Extra;
        public RedundantExtra(ExtraPrice Extra)
        {
            _Extra = Extra;
        }

        public Boolean DynamicInventory
        {
            get
            {
                return (_Extra.Flag & Convert.ToInt32(Math.Pow(2, 7))) > 0;
            }
            // Only ever sets the bit, adding 128 when it is clear; assigning false leaves Flag
            // unchanged.
            set
            {
                if (value && (_Extra.Flag & Convert.ToInt32(Math.Pow(2, 7))) == 0)
                {
                    _Extra.Flag += Convert.ToInt32(Math.Pow(2, 7));
                }
            }
        }
    }
}
