/*
 * One selectable complaint or suggestion type as an ID and a name, defaulting to 0 and an empty
 * name.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/GetComplaintType
    /// </summary>
    public class AppComplaintType
    {
        public int typeId { get; set; }//建议类型ID
        public string typeName { get; set; }//类型名称

        public AppComplaintType()
        {
            this.typeId = 0;
            this.typeName = String.Empty;
        }
    }
}
