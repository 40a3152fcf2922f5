/*
 * Exposes the SMS gateway settings through the cache. On a miss it loads NOTECONFIG and reads the
 * cache again, and it may still return null.
 */
using CRMAppServerProc.Cache;

namespace BravaLia.Crm.AppServer
{
    public partial class CrmAppServerPlatform
    {
        /// <summary>
        /// 短信网关设置（平台配置 NOTECONFIG），取法同 ImageConfig、BDConfig。
        /// </summary>
        public static NoteConfig NoteConfig
        {
            get
            {
                noteConfig = CacheManager.GetCache<NoteConfig>("WeChat_noteConfig", new string[] { "2", "2" });
                if (noteConfig == null)
                {
                    GetWechatPramFromBfpalt("NOTECONFIG");
                    noteConfig = CacheManager.GetCache<NoteConfig>("WeChat_noteConfig", new string[] { "2", "2" });
                }
                return noteConfig;
            }
        }
    }
}
