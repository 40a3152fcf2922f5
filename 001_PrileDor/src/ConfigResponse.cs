/*
 * Carries a configuration entry's company, sysid and key together with its string value.
 */
namespace PrileDor
{
    internal class ConfigResponse
    {
        public string company { get; set; }
        public string sysid { get; set; }
        public string key { get; set; }
        public string value { get; set; }
    }
}
