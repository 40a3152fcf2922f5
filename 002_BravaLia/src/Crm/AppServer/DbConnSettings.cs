/*
 * Holds one database connection's name, provider name, connection string and provider factory;
 * fields start empty or null.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;

namespace BravaLia.Crm.AppServer
{
    public class DbConnSettings
    {
        public String ConnName = string.Empty;
        public String ProviderName = string.Empty;
        public String ConnStr = string.Empty;
        public DbProviderFactory ProviderFactory = null;
    }
}
