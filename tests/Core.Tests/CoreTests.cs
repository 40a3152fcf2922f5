/*
 * Tests that need no server: a DES round trip through PrileDor.DES, and CyQuery's rewriting of
 * colon parameters into typed MySQL "@" parameters.
 */
using System.Data;
using EVVONEX.Pub;
using MySqlConnector;
using Xunit;

namespace Core.Tests
{
    public class DesTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            string cipher = PrileDor.DES.DesEncrypt("13800138000|会员", "20190101abc");
            Assert.Matches("^[0-9A-F]+$", cipher);
            // The text is encrypted with "20190101abc" and decrypted with "20190101", so the test
            // expects characters after the first eight of the key to change nothing.
            Assert.Equal("13800138000|会员", PrileDor.DES.DesDecrypt(cipher, "20190101"));
        }

        [Fact]
        public void DecryptOfTextThatIsNotHexGivesEmpty()
        {
            // Input that is not hex must give an empty string, not an exception.
            Assert.Equal("", PrileDor.DES.DesDecrypt("not hex!", "key"));
        }
    }

    public class CyParamTests
    {
        [Fact]
        public void ParamByNameCreatesATypedParameterNamedForTheDatabase()
        {
            var query = new CyQuery(new MySqlConnection());
            query.SQL.Add("select KSRQ from MOBILE_SIGN_GZ where JLBH=:JLBH");
            query.ParamByName("JLBH").AsInteger = 7;
            query.ParamByName("NAME").AsString = "abc";

            Assert.Equal("select KSRQ from MOBILE_SIGN_GZ where JLBH=@JLBH", query.SqlText);
            var p = query.Command.Parameters["@JLBH"];
            Assert.Equal(DbType.Int32, p.DbType);
            Assert.Equal(7, p.Value);
            // A string parameter takes the length of its value as its Size, so "abc" gives 3.
            Assert.Equal(3, query.Command.Parameters["@NAME"].Size);
            Assert.Same(query.ParamByName("JLBH"), query.Params[0]);
        }
    }
}
