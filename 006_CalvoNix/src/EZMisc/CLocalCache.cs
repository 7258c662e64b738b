/*
 * Groups two abstract local-cache lookups: clients by item and client id, and extras price lists
 * by item and extra id. Both fields stay null until assigned.
 */
namespace EZMisc
{
    /// <summary>The station's own caches, read straight from the local database.</summary>
    public class CLocalCache
    {
        public BCLocalCache_Clients Clients;
        public BCLocalCache_ItemExtrasPriceList ItemExtrasPriceList;
    }
    public abstract class BCLocalCache_Clients
    {
        public abstract EldeTro.Cache.bxClientLight Get(short iItemId, int iClientId);
    }
    public abstract class BCLocalCache_ItemExtrasPriceList
    {
        public abstract EldeTro.Cache.bxItemExtrasPriceList Get(short iItemId, int iExtraId);
    }
}
