/*
 * Exposes an item's service workers as Worker objects, loading the underlying dictionary from Data
 * once per instance and reusing it after that. The indexer looks up any worker by id, while
 * Actives lists only the active ones; Data and ItemId must be set before either is used.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Timing
{
    public class ItemWorkers
    {
        private Dictionary<short, bxServiceWorkers> _ServiceWorkers;
        private List<Worker> _Actives;

        public BCDBInterface Data { get; set; }
        public short ItemId { get; set; }

        private Dictionary<short, bxServiceWorkers> ServiceWorkers
        {
            get
            {
                if (_ServiceWorkers == null)
                    _ServiceWorkers = this.Data.ServiceWorkers(this.ItemId);

                return _ServiceWorkers;
            }
        }

        public Worker this[short Id]
        {
            get 
            {
                // Builds a fresh Worker on every call and, unlike Actives, does not filter on
                // bActive; an unknown Id throws KeyNotFoundException from the dictionary.
                bool V = this.ServiceWorkers[Id].bActive;
                return new Worker { WorkerId = this.ServiceWorkers[Id].iWorkerId, Name = this.ServiceWorkers[Id].sName, Treats = this.ServiceWorkers[Id].iTreats, Type = this.ServiceWorkers[Id].iWorkerType, Gender = (byte)this.ServiceWorkers[Id].iGender };
            }
        }

        public List<Worker> Actives
        {
            get
            {
                if (_Actives == null)
                {
                    // Keeps the dictionary's enumeration order, and the list is cached, so changes
                    // in Data after the first read are not seen.
                    IEnumerable<bxServiceWorkers> Active = this.ServiceWorkers.Values.ToList().Where(W => W.bActive);
                    _Actives = new List<Worker>();

                    foreach (bxServiceWorkers S in Active.ToList<bxServiceWorkers>())
                        _Actives.Add(new Worker { WorkerId = S.iWorkerId, Name = S.sName, Treats = S.iTreats, Type = S.iWorkerType, Gender = (byte)S.iGender });
                }

                return _Actives;
            }
        }
    }
}
