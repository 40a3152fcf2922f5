/*
 * Pairs a VIP id request with a string refund QR code response.
 */
namespace BravaLia.Crm.TelvoTix
{
    public class CRM_VIP_GETCASHCARDREFUNDQRCODE_P
    {
        public int vipID;
    }
    public class CRM_VIP_GETCASHCARDREFUNDQRCODE_R
    {
        public string QRCode;
    }
}
