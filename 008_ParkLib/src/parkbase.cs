/*
 * Holds the connection settings passed to ParkFactory.CreateInstance, which picks the connector
 * class from parkType and hands this whole object to that connector's SetParkBase.
 */
namespace ParkLib

{
    public class ParkBase
    {
        public string  appKey;
        public string appSecret;
        /// <summary>
        /// parkType.ToString() is appended to "ParkLib." to find the class; for example, "YUNTUO"
        /// resolves to ParkLib.YUNTUO. A name with no matching type throws, because GetType is
        /// called with throwOnError true.
        /// </summary>
        public ParkType parkType;
        public string Key;
        public string cid;
        public string usr;
        public string psw;
        public string token;
        public string appid;
        public string apiurl;
        public string AccessCode = "YOUR_ACCESS_CODE";
        public string CompanyID = "YOUR_COMPANY_ID";
        public string ParkingID = "YOUR_PARKING_ID";
        public string accessKeyID = "YOUR_ACCESS_KEY_ID";
        public string version = "2016-01-08";
        public string commKey = "YOUR_COMM_KEY";

        public string accesskeysecret = "YOUR_ACCESS_KEY_SECRET";
    }
}
