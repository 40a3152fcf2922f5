/*
 * Three cache kinds, implicitly numbered 0, 1 and 2 in declaration order.
 */
namespace CRMAppServerProc.Cache
{
    public enum WxCacheType
    {
        ServerCache, 
        MemberCache,
        RedisCache,
    }
}
