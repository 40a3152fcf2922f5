/*
 * Request parameter whose single field is the member id vipId.
 */
namespace ICrmLib.Model.vipCard
{
    public class CRM_VIP_GEVIPQRCODE_P
    {
        /// <summary>
        /// Vipid(必填)
        /// </summary>
        public int vipId;
    }
}
