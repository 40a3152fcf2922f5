/*
 * Holds two field-only carriers: a billId and status pair, and one template data entry whose color
 * defaults to "#000".
 */
namespace BravaLia.Crm.AppServer
{
    public class postdatajlbh
    {
        public int billId = 0;
        public int status = 0;
    }

    public class templatepostdata
    {
        public int id = 0;
        public string keytype = string.Empty;
        public string key = string.Empty;
        public string value = string.Empty;
        public string color = "#000";
        public int valuetype = 0;
    }
}
