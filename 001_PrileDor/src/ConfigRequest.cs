/*
 * Carries the company, prefix, key and sysid that identify a configuration entry.
 */
namespace PrileDor
{
    internal class ConfigRequest
    {
        public string company { get; set; }
        public string prefix { get; set; }
        public string key { get; set; }
        public string sysid { get; set; }
    }
}
