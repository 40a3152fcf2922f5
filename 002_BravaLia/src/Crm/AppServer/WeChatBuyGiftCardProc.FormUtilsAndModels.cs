/*
 * Holds helpers and data shapes for the gift-card purchase handler. EncryptWebData pads an ASCII
 * string with zero bytes to a multiple of eight, runs it through the library DES routine with the
 * given key and returns the result as hex text. DecryptWebData reverses those steps: it refuses
 * input whose decoded length is not a multiple of eight and strips zero bytes after decryption.
 * Three static checks test a string for emptiness, for an ID-card number pattern and for an
 * eleven-digit mobile number. The nested classes are plain field and property containers, and
 * several nest lists of one another: a rule holds item lists, and an item holds a detail list.
 * Their only logic is constructor defaults.
 */
using EVVONEX.Pub;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyGiftCardProc
    {
        #region 加解密protected static function
        /// <summary>
        /// 小程序端数据，用des方式加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string EncryptWebData(string data, Byte[] key)
        {
            // The method reads data.Length first, so a null data throws NullReferenceException. An
            // empty string returns empty before the key is used.
            int len = data.Length;
            if (len == 0)
                return string.Empty;
            // Encoding.ASCII replaces each character outside 0–127 with '?', so only plain ASCII
            // text comes back unchanged.
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            Byte[] inBytes = null;
            int bytelen = bytes.Length;
            // rest is how far the text runs past its last full 8-byte DES block, and the buffer
            // grows to the next multiple of 8. For example, "hello" gives 5 bytes, rest 5 and a
            // buffer of 5 + 8 - 5 = 8, with bytes 5 to 7 left as padding. Input of exactly 16
            // bytes gets no padding.
            int rest = bytelen % 8;
            if (rest == 0)
                inBytes = new byte[bytelen];
            else
                inBytes = new byte[bytelen + 8 - rest];
            // Copies the text bytes to the front of the padded buffer, so every position from
            // bytelen onward is padding.
            for (int i = 0; i < bytelen; i++)
            {
                inBytes[i] = bytes[i];
            }
            if (rest > 0)
            {
                // Writes the 8 - rest padding bytes as zero. These are the bytes DecryptWebData
                // removes again after decrypting.
                for (int i = 0; i < 8 - rest; i++)
                {
                    inBytes[bytelen + i] = 0;
                }
            }
            // The buffer passed here always has a length that is a multiple of 8. The library DES
            // routine encrypts it with the caller's key, and the cipher bytes are returned as hex
            // text.
            Byte[] outBytes = EVVONEX.Pub.EncryptUtils.DesEncrypt(key, inBytes);
            return EVVONEX.Pub.FormatUtils.BytesToHexStr(outBytes);
        }
        /// <summary>
        /// 小程序端数据，用des方式解密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string DecryptWebData(string data, Byte[] key)
        {
            // As in EncryptWebData, a null data throws at Length and an empty string returns
            // empty.
            int len = data.Length;
            if (len == 0)
                return string.Empty;
            // The library helper turns the hex text back into raw bytes before any length check.
            Byte[] inBytes = EVVONEX.Pub.FormatUtils.HexStrToBytes(data);
            int byteLen = inBytes.Length;
            // If the decoded byte count is not a whole number of 8-byte blocks, the method returns
            // empty without calling DES.
            int rest = byteLen % 8;
            if (rest != 0)
                return string.Empty;
            // The loop never stops at the first non-zero byte, so zeroCount ends as the number of
            // zero bytes anywhere in the decrypted buffer.
            int zeroCount = 0;
            Byte[] outBytes = EVVONEX.Pub.EncryptUtils.DesDecrypt(key, inBytes);
            for (int i = outBytes.Length - 1; i >= 0; i--)
            {
                if (outBytes[i] == 0)
                    zeroCount++;

            }
            // Keeps the first Length - zeroCount bytes. For "hello" padded to 8 bytes, zeroCount
            // is 3 and the 5 text bytes remain. Each zero byte inside the text is also counted and
            // cuts one more byte from the end.
            byte[] outBytes2 = new byte[outBytes.Length - zeroCount];
            for (int i = 0; i < outBytes.Length - zeroCount; i++)
            {
                outBytes2[i] = outBytes[i];
            }
            // Decodes with Encoding.Default, while EncryptWebData encodes with ASCII. The two give
            // the same text for plain ASCII bytes.
            return System.Text.Encoding.Default.GetString(outBytes2);
        }
        #endregion 小程序端数据，用des方式加密
        /// <summary>
        /// A static 8-byte array, the length a DES key takes, which is the form the key parameter
        /// of the two helpers expects.
        /// </summary>
        static Byte[] DesKey = new Byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        //form代码库转移函数
        #region form代码库转移函数

        /// <summary>
        /// 输入内容是否为空
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static bool WeChatDecideIsNull(string input)
        {
            // Returns true for both null and the empty string. Input made only of spaces counts as
            // not empty.
            return string.IsNullOrEmpty(input);

        }

        /// <summary>
        /// 输入内容是否为身份证号码
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        private static bool WeChatDecideIsIDCard(string strInput)
        {

            // Trim removes surrounding whitespace before matching. A null strInput throws here.
            string strCode = strInput.Trim();

            // A trimmed length of 15 selects the old-format pattern. Every other length falls
            // through to the new-format pattern, which fails unless the text is exactly 18
            // characters.
            if (strCode.Length == 15)
            {
                //旧卡

                Regex myReg1 = new Regex(@"^[1-9]\d{7}((0\d)|(1[0-2]))(([0|1|2]\d)|3[0-1])\d{2}[xX\d]$");

                // Old format: a leading digit 1–9, seven more digits, a month of 00 to 12, a day
                // of 0, 1 or 2 plus any digit or 30 to 31, two digits, and a final digit or x/X.
                // That makes 15 characters.
                Match mch1 = myReg1.Match(strCode);

                return mch1.Success;

            }

            //新卡

            Regex myReg = new Regex(@"^[1-9]\d{5}[1-9]\d{3}((0\d)|(1[0-2]))(([0|1|2]\d)|3[0-1])\d{3}[xX\d]$");

            // New format: a six-digit prefix and a four-digit year, neither starting with 0, then
            // month and day as in the old format, three digits, and a final digit or x/X. Only
            // digit ranges are checked, so a date such as month 02, day 31 still matches.
            Match mch = myReg.Match(strCode);

            return mch.Success;

        }

        /// <summary>
        /// 输入框手机号码判断格式是否正确
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        private static bool WeChatDecideIsTelePhone(string strInput)
        {
            /** 国内目前开放的手机号码首位字符变化如下：
  2012年及之前 ： 首位为 13
  2013年开始 ： 首位为 15 18
  2014年开始 ： 首位为 14 17
  2015年开始 ：首位为 16
  2018年开始 ： 首位为 19
*/
            string strCode = strInput.Trim();
            // Accepts exactly 11 digits starting with 1, with any second digit, after trimming.
            // "13812345678" matches, but a 10-digit number or one with a leading + does not. Null
            // input throws at Trim.
            Regex myReg = new Regex(@"^1\d{10}$");
            Match mch = myReg.Match(strCode);

            return mch.Success;

        }

        #endregion form代码库转移函数
        #region 新版电子券代码


        /// <summary>
        /// 电子券卡片列表网址跳转列表
        /// </summary>
        public class GiftCardNavImgList
        {
            /// <summary>
            /// Both fields start as empty strings rather than null.
            /// </summary>
            public string imgUrl = "";
            public string url = "";
        }

        /// <summary>
        /// 电子券账户列表
        /// </summary>
        public class GiftCardAccount
        {
            public string id = "";
            /// <summary>
            /// money is a double, like the other amounts in these models, so sums are floating
            /// point rather than decimal.
            /// </summary>
            public double money = 0;
            public string cardNumber = "";
            /// <summary>
            /// Both date fields default to DateTime.MinValue, so a date that is never filled in
            /// reads as year 1.
            /// </summary>
            public DateTime vaildDate = DateTime.MinValue;
            public string cardName = "";
            public string imgUrl = "";
            public string sendMessage = "";
            public string nickNameFrom = "";
            public DateTime sendTime = DateTime.MinValue;
            public int seq = 0;
            public int cardID = 0;
            /// <summary>
            /// The integer fields, including iGive and cardimgid, default to 0 until a query fills
            /// them.
            /// </summary>
            public int iGive = 0;
            public int cardimgid = 0;

        }

        /// <summary>
        /// 电子券信息
        /// </summary>
        public class WeChatGitCardRule
        {

            /// <summary>
            /// 单据ID
            /// </summary>
            public int billId
            {
                get;
                set;
            }

            /// <summary>
            /// 卡图片
            /// </summary>
            public string cardImgUrl
            {
                get;
                set;
            }

            /// <summary>
            /// 卡图片ID
            /// </summary>
            public int cardImgId
            {
                get;
                set;
            }

            /// <summary>
            /// 卡种
            /// </summary>
            public int cardType
            {
                get;
                set;
            }

            /// <summary>
            /// 卡种类型
            /// </summary>
            public int kindId
            {
                get;
                set;
            }

            /// <summary>
            /// 单价
            /// </summary>
            public double singleMoney
            {
                get;
                set;
            }

            /// <summary>
            /// 面额总额
            /// </summary>
            public double totalMoney
            {
                get;
                set;
            }

            /// <summary>
            /// faceId has no summary, and the constructor does not set it, so it starts at 0.
            /// </summary>
            public int faceId
            {
                get;
                set;
            }

            /// <summary>
            /// 购买限量
            /// </summary>
            public int limitNumber
            {
                get;
                set;
            }

            /// <summary>
            /// 购买限量说明
            /// </summary>
            public string limitContent
            {
                get;
                set;
            }


            /// <summary>
            /// 会员购买限量
            /// </summary>
            public int limitNumberVip
            {
                get;
                set;
            }

            /// <summary>
            /// 会员购买限量说明
            /// </summary>
            public string limitContentVip
            {
                get;
                set;
            }


            /// <summary>
            /// 会员电子券购买限量
            /// </summary>
            public int limitNumberVip_DC
            {
                // The constructor does not set this field or limitContentVip_DC, so they start at
                // 0 and null.
                get;
                set;
            }

            /// <summary>
            /// 会员电子券购买限量说明
            /// </summary>
            public string limitContentVip_DC
            {
                get;
                set;
            }

            /// <summary>
            /// 活动电子券
            /// </summary>
            public List<WeChatGitCardRuleOther> other
            {
                // Holds WeChatGitCardRuleOther entries. The constructor sets it to null, so check
                // it before iterating.
                get;
                set;
            }

            /// <summary>
            /// 普通电子券
            /// </summary>
            public List<WeChatGitCardRuleItem> item
            {
                // Holds WeChatGitCardRuleItem entries. Like other, it starts null.
                get;
                set;
            }

            /// <summary>
            /// 卡列表
            /// </summary>
            public List<CardKindItem> cardimgitem = null;



            /// <summary>
            /// The constructor sets only some members. kindId, singleMoney, totalMoney, faceId and
            /// the _DC limits keep their C# defaults, and item, other and cardimgitem all start
            /// null.
            /// </summary>
            public WeChatGitCardRule()
            {
                billId = 0;
                cardImgUrl = "";
                item = null;
                cardImgId = 0;
                cardType = 0;
                other = null;
                limitNumber = 0;
                limitContent = "";
                limitNumberVip = 0;
                limitContentVip = "";

            }
        }

        /// <summary>
        /// 其他电子卷
        /// </summary>

        public class WeChatGitCardRuleOther
        {
            /// <summary>
            /// 面额开始金额
            /// </summary>
            public Double beginMoney
            {
                // beginMoney and endMoney are the two ends of a face-value span. preferential,
                // yhbl and giftId belong to that span.
                get;
                set;
            }

            /// <summary>
            /// 面额结束金额
            /// </summary>
            public Double endMoney
            {
                get;
                set;
            }

            /// <summary>
            /// 赠送类型
            /// </summary>
            public int preferential
            {
                get;
                set;
            }

            /// <summary>
            /// 优惠比例
            /// </summary>
            public Double yhbl
            {
                get;
                set;
            }

            /// <summary>
            /// 赠送信息
            /// </summary>
            public int giftId
            {
                get;
                set;
            }

            /// <summary>
            /// 备注
            /// </summary>
            public string note
            {
                get;
                set;
            }


            /// <summary>
            /// Numbers start at 0 and note starts empty. The constructor never sets endMoney, so it
            /// keeps its default of 0.
            /// </summary>
            public WeChatGitCardRuleOther()
            {
                beginMoney = 0;
                beginMoney = 0;
                note = "";
                yhbl = 0;
                preferential = 0;
                giftId = 0;

            }

        }


        /// <summary>
        /// 优惠金额
        /// </summary>
        public class WeChatGitCardRuleItem
        {
            /// <summary>
            /// 面额
            /// </summary>
            public Double money
            {
                // money is the face value, and payAmount below is the amount paid for it. Both
                // start at 0.
                get;
                set;
            }

            /// <summary>
            /// 优惠方式
            /// </summary>
            public int preferential
            {
                get;
                set;
            }

            /// <summary>
            /// 支付金额
            /// </summary>
            public Double payAmount
            {
                get;
                set;
            }

            /// <summary>
            /// 赠送ID
            /// </summary>
            public int giftId
            {
                get;
                set;
            }

            /// <summary>
            /// 图片
            /// </summary>
            public string imgUrl
            {
                get;
                set;
            }

            /// <summary>
            /// 卡类型，1-次卡，2-储值卡
            /// </summary>
            public int cardType
            {
                get;
                set;
            }


            /// <summary>
            /// 说明
            /// </summary>
            public string note
            {
                get;
                set;
            }

            public int faceId
            { get; set; }

            /// <summary>
            /// centGift has no summary, and the constructor does not set it, so it starts at 0.
            /// </summary>
            public Double centGift
            { get; set; }

            /// <summary>
            /// 购买限量
            /// </summary>
            public int limitNumber
            {
                get;
                set;
            }

            /// <summary>
            /// 购买限量说明
            /// </summary>
            public string limitContent
            {
                get;
                set;
            }
            /// <summary>
            /// 会员限量
            /// </summary>
            public int limitNumber_HY
            {
                // limitNumber_HY and its text limitNumberContent_HY are a separate limit from
                // limitNumber and limitContent.
                get;
                set;
            }

            /// <summary>
            /// 会员限量说明
            /// </summary>
            public string limitNumberContent_HY
            {
                get;
                set;
            }

            /// <summary>
            /// 单价
            /// </summary>
            public double singleMoney
            {
                get;
                set;
            }

            /// <summary>
            /// 面额总额
            /// </summary>
            public double totalMoney
            {
                get;
                set;
            }


            /// <summary>
            /// 赠送详情
            /// </summary>
            public List<WeChatGiveGiftCardRuleDetail> detail
            {
                // A per-item list of WeChatGiveGiftCardRuleDetail entries, each with a
                // moneyBegin–moneyEnd span and a scale. The constructor does not set it, so it
                // starts null.
                get;
                set;
            }


            /// <summary>
            /// The constructor does not assign limitContent or limitNumberContent_HY, so they start
            /// null, unlike imgUrl and note, which start empty.
            /// </summary>
            public WeChatGitCardRuleItem()
            {
                money = 0;
                imgUrl = "";
                payAmount = 0;
                preferential = 0;
                giftId = 0;
                cardType = 0;
                note = "";

            }
        }

        /// <summary>
        /// 赠送方式明细
        /// </summary>
        public class WeChatGiveGiftCardRuleDetail
        {
            /// <summary>
            /// 金额开始金额
            /// </summary>
            public Double moneyBegin = 0;

            /// <summary>
            /// 金额结束金额
            /// </summary>
            public Double moneyEnd = 0;

            /// <summary>
            /// 赠送比例
            /// </summary>
            public Double scale = 0;

            /// <summary>
            /// 赠送说明
            /// </summary>
            public string note = "";
        }



        /// <summary>
        /// 电子券活动赠送
        /// </summary>	
        public class WeChatActivityGitCardRule
        {
            /// <summary>
            /// 单据ID
            /// </summary>
            public int billId
            {
                get;
                set;
            }

            /// <summary>
            /// 规则标题
            /// </summary>	
            public string ruleTitle
            {
                get;
                set;
            }

            /// <summary>
            /// 卡图片
            /// </summary>
            public string cardImgUrl
            {
                get;
                set;
            }

            //卡图片ID
            public int cardImgId
            {
                get;
                set;
            }

            /// <summary>
            /// 面额
            /// </summary>
            public Double money
            {
                get;
                set;
            }

            /// <summary>
            /// 优惠方式
            /// </summary>
            public int preferential
            {
                get;
                set;
            }

            /// <summary>
            /// 支付金额
            /// </summary>
            public Double payAmount
            {
                get;
                set;
            }

            /// <summary>
            /// 赠送ID
            /// </summary>
            public int giftId
            {
                get;
                set;
            }

            /// <summary>
            /// 内容
            /// </summary>
            public string content
            {
                get;
                set;
            }

            /// <summary>
            /// 消费限量
            /// </summary>
            public int limit
            {
                get;
                set;
            }

            /// <summary>
            /// 消费限量说明
            /// </summary>
            public string limitNote
            {
                get;
                set;
            }

            /// <summary>
            /// 每次限量
            /// </summary>
            public int onetLimit
            {
                // onetLimit pairs with oneLimitNote, and limit pairs with limitNote.
                get;
                set;
            }

            /// <summary>
            /// 每次限量说明
            /// </summary>
            public string oneLimitNote
            {
                get;
                set;
            }

            /// <summary>
            /// 卡类型，1-次卡，2-储值卡
            /// </summary>
            public int cardType
            {
                get;
                set;
            }


            /// <summary>
            /// 临时中奖次数
            /// </summary>
            public int tmpWonNum
            {
                get;
                set;
            }

            /// <summary>
            /// Every property of this class is set here, strings to empty and numbers to 0, so no
            /// member starts null.
            /// </summary>
            public WeChatActivityGitCardRule()
            {
                billId = 0;
                ruleTitle = "";
                cardImgUrl = "";
                cardImgId = 0;
                money = 0;
                payAmount = 0;
                preferential = 0;
                giftId = 0;
                content = "";
                limit = 0;
                limitNote = "";
                onetLimit = 0;
                oneLimitNote = "";
                cardType = 0;
                tmpWonNum = 0;



            }

        }




        /// <summary>
        /// 电子券卡种选择列表
        /// </summary>
        public class GiftCardChoice
        {
            /// <summary>
            /// 卡种列表
            /// </summary>
            public List<CardKind> kindList = null;
            /// <summary>
            /// 星级卡可以购买的面额
            /// </summary>
            public List<CardKindItem> starCardList = null;
        }

        /// <summary>
        /// 卡种类
        /// </summary>
        public class CardKind
        {
            /// <summary>
            /// 卡类ID
            /// </summary>
            public int kindId;

            /// <summary>
            /// 卡类名称
            /// </summary>
            public string kindName = "";

            /// <summary>
            /// 卡类型图标
            /// </summary>
            public string kindImg = "";
            /// <summary>
            /// 卡列表
            /// </summary>
            public List<CardKindItem> item = null;
        }

        /// <summary>
        /// 卡列表
        /// </summary>
        public class CardKindItem
        {
            /// <summary>
            /// 卡片ID
            /// </summary>
            public int cardImgId;
            /// <summary>
            /// 卡片名称
            /// </summary>
            public string cardImgName = "";
            /// <summary>
            /// 卡片图标
            /// </summary>
            public string cardImgUrl = "";
        }

        /// <summary>
        /// 购买电子券
        /// </summary>
        public class CardSaleBill
        {
            /// <summary>
            /// id is a string and billId an int, and the two are separate fields.
            /// </summary>
            public string id = "";
            public int billId = 0;
            /// <summary>
            /// billTime is text rather than a DateTime, unlike the dates in CardTransferDetail.
            /// </summary>
            public string billTime = "";
            public int cardQuantity = 0;
            public double cardMoney = 0;
            public double totalMoney = 0;
            public string cardImgUrl = "";
            /// <summary>
            /// status starts at 0.
            /// </summary>
            public int status = 0;
            public string sendPhone = "";
            public string sendName = "";
            /// <summary>
            /// note has no initializer, so it starts null while the other strings start empty.
            /// </summary>
            public string note;
        }
        /// <summary>
        /// 转赠电子券详情
        /// </summary>
        public class CardTransferDetail
        {
            public int billId = 0;
            public string sendPhone = "";
            public double totalMoney = 0;
            public string statusNote = "";
            /// <summary>
            /// sendTime and billTime default to DateTime.MinValue until they are filled.
            /// </summary>
            public DateTime sendTime = DateTime.MinValue;
            public DateTime billTime = DateTime.MinValue;
            public string nickName = "";
            public string sendName = "";
            public string sendMessage = "";
            /// <summary>
            /// item holds the GiftCardAccount entries of the transfer and starts null.
            /// </summary>
            public List<GiftCardAccount> item = null;
        }

        /// <summary>
        /// 电子券退款
        /// </summary>
        public class GiftCardRefund
        {
            public int seq = 0;
            public string code = "";
            /// <summary>
            /// The amount field is named totaleMoney, unlike totalMoney elsewhere, and any code
            /// that reads it must use this spelling.
            /// </summary>
            public double totaleMoney = 0;
            public int publicId = 0;
        }
        #endregion
    }
}
