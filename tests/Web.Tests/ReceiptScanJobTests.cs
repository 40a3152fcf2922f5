/*
 * QrCode builds the encrypted text of a sales slip. Each test posts that text to
 * WeChat.calcRSaleBillCent as a member whose unionid is linked to a fresh vipId. Before that, it
 * seeds a POS and its store so that the slip's POS code resolves to a store. The amounts on the
 * slips are in fen, and the points are expected at one per yuan.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// Receipt-scan points (WeChat.calcRSaleBillCent): the slip's QR code is scored at the BFCRM XML server
// (bfcrm_url -> BfcrmXmlStandIn), one point per yuan.
public class ReceiptScanJobTests
{
    // The QR code of a sales slip: DES-CBC with key and IV "YOUR_KEY", PKCS7, Base64 (as Des64Decrypt reads it).
    static string QrCode(string text)
    {
        // The same key bytes are passed to CreateEncryptor as both key and IV. TransformFinalBlock
        // encrypts the whole text in one call, with PKCS7 filling the last block.
        using (var des = new DESCryptoServiceProvider { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
        {
            byte[] k = Encoding.UTF8.GetBytes("YOUR_KEY"), b = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(des.CreateEncryptor(k, k).TransformFinalBlock(b, 0, b.Length));
        }
    }

    [Fact]
    public void ThreeReceiptScansInARow_EachScoresItsPoints()
    {
        string n = new Random().Next(100000, 999999).ToString(), oid = "oRcp992020";
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13993" + n, vipName = "扫码会员", unionid = oid + "u" })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='" + oid + "u'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + oid + "u'," + vipId + ");" +
            "delete from POS where POS='P992020'; delete from MDDY where MDID=992020;" +
            "insert into POS(MDID,POS) values(992020,'P992020'); insert into MDDY(MDID,MDDM,MDMC) values(992020,'992020','扫码店')");

        for (int i = 1; i <= 3; i++)
        {
            // The fields are comma separated: 1001, the amount i*10000 fen (100, 200 and 300
            // yuan), the current time, a slip number n followed by i, and the POS code. Because i
            // differs on each scan, every scan is a different slip.
            string qr = QrCode("1001," + i * 10000 + "," + DateTime.Now.ToString("yyyyMMddHHmmss") + "," + n + i + ",P992020");
            JObject r = PostWx("WeChat.calcRSaleBillCent", Envelope(new { qrCode = qr }, openid: oid, unionid: oid + "u"));
            Assert.True((int)r["apiStatus"] == 0, "scan " + i + ": " + r["info"]);
            // Scan i expects i*100 points, so the second and third scans in a row still score in
            // full.
            Assert.Equal(i * 100.0, (double)r["data"]["gainPoint"]);
        }
    }

    [Fact]
    public void ReceiptScan_StoresItsPointsWithTheSlip()
    {
        string n = new Random().Next(100000, 999999).ToString(), oid = "oRcp992021";
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13994" + n, vipName = "扫码会员", unionid = oid + "u" })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='" + oid + "u'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + oid + "u'," + vipId + ");" +
            "delete from POS where POS='P992021'; delete from MDDY where MDID=992021;" +
            "insert into POS(MDID,POS) values(992021,'P992021'); insert into MDDY(MDID,MDDM,MDMC) values(992021,'992021','扫码店')");

        string qr = QrCode("1001,5000," + DateTime.Now.ToString("yyyyMMddHHmmss") + ",s" + n + ",P992021");
        JObject r = PostWx("WeChat.calcRSaleBillCent", Envelope(new { qrCode = qr }, openid: oid, unionid: oid + "u"));
        Assert.True((int)r["apiStatus"] == 0, (string)r["info"]);
        Assert.Equal(50.0, (double)r["data"]["gainPoint"]);
        // The points are expected both on the MOBILE_SELLCODE row found by the slip number "s"+n
        // and on the CRMBSKJL row that its JYBH points to.
        Assert.Equal(50.0, double.Parse(Scalar("select JF from MOBILE_SELLCODE where TIMEINT='s" + n + "'")));
        Assert.Equal(50.0, double.Parse(Scalar("select b.JF from MOBILE_SELLCODE a, CRMBSKJL b where a.JYBH=b.JLBH and a.TIMEINT='s" + n + "'")));
    }
}
