/*
 * Reads a base URL and an app secret from the application settings on first use, then caches each
 * in a static field so later reads skip the configuration lookup.
 */
namespace CRMAppServerProc.src.TelvoTix
{
   public  class DAMAIManager
    {
        public  DAMAIManager()
        {
           
        }

        /// <summary>
        /// Stays empty until a non-empty setting is read, so while the key is absent the lookup
        /// repeats on every access.
        /// </summary>
        private static string api_BaseUrl = string.Empty;
        private static string api_format = "json";
        private static string api_appSecret = string.Empty;

        public static string TelvotixApiBaseUrl
        {
            get
            {
                if (string.IsNullOrEmpty(api_BaseUrl))
                {
                    // A missing key leaves the property returning an empty string, not null.
                    if (System.Configuration.ConfigurationManager.AppSettings["DM_url"] != null)
                    {
                        api_BaseUrl = System.Configuration.ConfigurationManager.AppSettings["DM_url"].ToString();
                    }
                }
                return api_BaseUrl;
            }
        }

        public static string ApiAppSecret
        {
            get
            {
                // Cached the same way as the base URL.
                if (string.IsNullOrEmpty(api_appSecret))
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["DM_token"] != null)
                    {
                        api_appSecret = System.Configuration.ConfigurationManager.AppSettings["DM_token"].ToString();
                    }
                  
                }
                return api_appSecret;
            }
        }

    }
}
