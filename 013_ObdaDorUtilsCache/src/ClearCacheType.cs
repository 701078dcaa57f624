/*
 * Chooses what ObdaDorCache.ClearCache drops: everything, one key, or keys sharing a prefix.
 */
namespace ObdaDor.Utils.Cache
{
    public enum ClearCacheType
    {
        ALL,
        SPECIFIC_KEY,
        SPECIFIC_KEY_PREFIX
    }

}
