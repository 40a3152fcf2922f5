/*
 * Holds one gift record as four plain settable properties, with no logic or validation.
 */
namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 礼品信息
    /// </summary>
    public class GiftInfo2
    {
        public int lpid { get; set; }

        public string lpmc { get; set; }

        public int lpsl { get; set; }

        public string lpdm { get; set; }
    }
}
