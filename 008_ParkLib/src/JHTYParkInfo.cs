/*
 * Top-level JHTY reply: resultCode 0 means success, and dataItems holds any returned records.
 */
namespace ParkLib
{
    using System.Collections.Generic;

    public class JHTYParkInfo
    {
        public string serviceId = string.Empty;
        public int resultCode = 0;
        public string message = string.Empty;
        public List<JHTYParkInfoItem> dataItems = new List<JHTYParkInfoItem>();
    }
}
