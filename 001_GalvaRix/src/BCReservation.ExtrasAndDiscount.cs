/*
 * Fills in extra descriptions from the database and checks whether any discount applies to the
 * reservation. It walks the sub-items, each sub-item's extras and the top-level extras. Both
 * methods swallow every exception, so a failed lookup or bad entry never reaches the caller.
 */
namespace GalvaRix
{
    //***** Class Start *****
    public abstract partial class BCReservation
    {
        private void TranslateExtras()
        {
            try
            {
                if (this.lstSubItems != null)
                {
                    foreach (EldeTro.CSubItem eachsubitem in lstSubItems)
                    {
                        if (eachsubitem.lstAdds != null)
                        {
                            foreach (EldeTro.CAdd eachitem in eachsubitem.lstAdds)
                            {
                                // Each lookup has its own try, so one failing extra does not stop
                                // the loop over the rest.
                                try
                                {
                                    string sExtra = this._DBInterface.dsExtraInfo(eachitem.iItemId, eachitem.iExtraId).Tables[0].Rows[0]["sDesc_1"].ToString();
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }

                if (this.lstAdds != null)
                {
                    foreach (EldeTro.CAdd eachextra in lstAdds)
                    {
                        try
                        {
                            // Reads column sDesc_1 of the first row of the first table; if the
                            // lookup returns no table or no row, the exception is caught and the
                            // extra keeps its current description.
                            string sExtra = this._DBInterface.dsExtraInfo(eachextra.iItemId, eachextra.iExtraId).Tables[0].Rows[0]["sDesc_1"].ToString();
                            // A null or empty description from the database leaves the existing
                            // sDesc in place.
                            if (!string.IsNullOrEmpty(sExtra))
                            {
                                eachextra.sDesc = sExtra;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Returns true when any sub-item, any sub-item extra or any top-level extra has cDiscount
        /// above zero; for example, a sub-item at 0 with one extra at 2.5 gives true.
        /// </summary>
        private bool HasDiscount()
        {
            bool bRet = false;
            try
            {
                if (this.lstSubItems != null)
                {
                    foreach (EldeTro.CSubItem eachsubitem in this.lstSubItems)
                    {
                        if (eachsubitem.cDiscount > 0)
                        {
                            bRet = true;
                        }
                        if (eachsubitem.lstAdds != null)
                        {
                            foreach (EldeTro.CAdd eachextra in eachsubitem.lstAdds)
                            {
                                if (eachextra.cDiscount > 0)
                                {
                                    bRet = true;
                                }
                            }
                        }
                    }
                }

                if (this.lstAdds != null)
                {
                    foreach (EldeTro.CAdd eachextra in this.lstAdds)
                    {
                        if (eachextra.cDiscount > 0)
                        {
                            bRet = true;
                        }
                    }
                }
            }
            catch
            {
            }
            // If an exception stops the walk, any true already found is still returned.
            return bRet;
        }

    }//***** Class End *****
}
