/*
 * Pairs a VIP id request with a string pay QR code response.
 */
namespace BravaLia.Crm.TelvoTix
{
    public class CRM_VIP_GETCASHCARDPAYQRCODE_P
    {
        public int vipID;
    }

    public class CRM_VIP_GETCASHCARDPAYQRCODE_R
    {
        public string QRCode;
    }
}
