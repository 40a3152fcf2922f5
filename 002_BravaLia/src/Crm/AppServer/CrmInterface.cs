/*
 * Response envelope with a status, a data payload of any type, info text and a timestamp.
 */
using System;

namespace BravaLia.Crm.AppServer {
    public partial class CrmInterface {
        public int apiStatus = 0;
        public Object data = null;
        public string info = string.Empty;
        public int timestamp = 0;
    }
}
