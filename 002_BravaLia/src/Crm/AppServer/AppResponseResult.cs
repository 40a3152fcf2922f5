/*
 * Yes/no reply whose result starts as "N", so an untouched reply reads as no.
 */
namespace BravaLia.Crm.AppServer
{
    public class AppResponseResult
    {
        public string result { get; set; } //响应的结果，为Y或者N

        public AppResponseResult()
        {
            this.result = "N";
        }
    }
}
