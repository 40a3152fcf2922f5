/*
 * Carries error code, message, result and card id strings, all initialised empty.
 */
using System;
namespace BravaLia.Crm.AppServer
{
    public class Token1
    {
        public String errCode = String.Empty;
        public String errMessage = String.Empty;
        public String result = String.Empty;
        public String card_id = String.Empty;
    }
}
