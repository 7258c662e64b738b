/*
 * Abstract base class that holds the bookkeeping export parameters for subclasses and requires
 * each subclass to override ToString.
 */
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.HashExport
    {
    public abstract class BCBookKeepingExport_MoveInLine
        {
        protected CBookKeepingExportParams _Params;
        public abstract override string ToString();
        }
    }
