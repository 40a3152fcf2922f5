/*
 * Wraps the scan-to-pay gateway calls. Each request method fills a string dictionary from its
 * request object and the shared CScanBBaseInfo, signs it with AppKey, posts it as JSON and maps
 * the reply into a CallBackInfo. Every reply is first read as a flat string dictionary for
 * CScanBUtil.CheckSign, and only after that check passes is it read again as ResponseInfo, so no
 * result field is set on an unverified reply. CScanB_GetPost reads the gateway's form-posted
 * notification the same way. NotifyAlipayProcessResult writes the plain-text acknowledgement back
 * on the current response.
 */
using System;
using System.Collections.Generic;
using PaymentLib;
using System.Web;

namespace PaymentLib.PosCScanB
{
    /// <summary>
    /// 中金 银联扫码支付
    /// </summary>
    public class CScanBPay : PayBase
    {
        /// <summary>
        /// The class's only field of its own. MsgSrc and AppKey go into every request, and QRUrl or
        /// PayInfoQueryAddr decides where each request is posted.
        /// </summary>
        private CScanBBaseInfo _baseinfo;

        /// <summary>
        /// The reference is kept, not copied, and AppKey, MsgSrc, QRUrl, PayInfoQueryAddr and MsgSrcId
        /// are read again on every call, so later changes to info take effect.
        /// </summary>
        public CScanBPay(CScanBBaseInfo info)
        {
            _baseinfo = info;
        }
        /// <summary>
        /// 请求二维码
        /// </summary>
        /// <param name="reqinfo">请求信息</param>
        /// <returns></returns>
        public CallBackInfo RequsetQR(RequestQR reqinfo)
        {
            // Stays exactly as constructed, with no Type or Msg set here, when the reply's
            // signature does not verify.
            CallBackInfo back = new CallBackInfo();
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("msgSrc", _baseinfo.MsgSrc);
            parms.Add("msgType",CScanBMsgType.getQRCode);
            parms.Add("mid", reqinfo.Mid);
            parms.Add("tid", reqinfo.Tid);
            parms.Add("billNo", reqinfo.BillNo);
            // Dates are sent as text. BillDate is formatted yyyy-MM-dd, and the timestamps are
            // formatted yyyy-MM-dd HH:mm:ss in the server's local time.
            parms.Add("billDate", reqinfo.BillDate.ToString("yyyy-MM-dd"));
            parms.Add("walletOption", reqinfo.WalletOption);
            parms.Add("totalAmount", reqinfo.TotalAmount);
            parms.Add("billDesc", reqinfo.billDesc);
            parms.Add("instMid", reqinfo.InstMid);
            parms.Add("requestTimestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // The code expires five minutes after this call: a request at 14:30:00 sends 14:35:00
            // the same day. DateTime.Now is read again here, so this value is computed apart from
            // requestTimestamp.
            parms.Add("expireTime", DateTime.Now.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss"));
            // This must stay the last Add. MakeSign sees only the entries present at this point,
            // so a parameter added after it would travel unsigned. The sign entry itself then goes
            // out in the JSON.
            parms.Add("sign", CScanBUtil.MakeSign(parms, _baseinfo.AppKey, "UTF-8"));
            string jsonParam = Newtonsoft.Json.JsonConvert.SerializeObject(parms);
            // Requests go to the gateway at QRUrl (a query to PayInfoQueryAddr); NotifyUrl is the
            // merchant's own address for the gateway's notifications.
            string strResult = CScanBUtil.CreateHttpPostRequest(jsonParam, _baseinfo.QRUrl);
            // The raw fields are read into a string dictionary so that CheckSign can verify them
            // before anything is trusted.
            Dictionary<string, string> parmsback = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(strResult);
            if (CScanBUtil.CheckSign(parmsback, _baseinfo.AppKey, "UTF-8"))
            {
                // The same text is read again into typed fields, so billDate must parse as a
                // DateTime.
                ResponseInfo ResInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseInfo>(strResult);
                // Only the exact string SUCCESS counts. Any other errCode, null included, gives
                // Error with the gateway's errMsg.
                if (ResInfo.errCode == "SUCCESS")
                {
                    back.Type = SuccessType.Success;
                    // CupReserved carries billQRCode back to the caller, and OrderNumber carries
                    // the billNo as the gateway echoed it.
                    back.CupReserved = ResInfo.billQRCode;
                    back.Msg = ResInfo.errMsg;
                    back.RespTime = ResInfo.billDate;
                    back.OrderNumber = ResInfo.billNo;
                }
                else
                {
                    back.Type = SuccessType.Error;
                    back.Msg = ResInfo.errMsg;

                }
            }
            return back;
        }
        /// <summary>
        /// 刷新二维码
        /// </summary>
        /// <param name="flashinfo"></param>
        /// <returns></returns>
        public CallBackInfo ReflashQR(ReflashQR flashinfo)
        {
            CallBackInfo back = new CallBackInfo();
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("msgSrc", _baseinfo.MsgSrc);
            parms.Add("msgType",CScanBMsgType.updateQRCode);
            parms.Add("mid", flashinfo.Mid);
            parms.Add("tid", flashinfo.Tid);
            parms.Add("billNo", flashinfo.BillNo);
            parms.Add("billDate", flashinfo.BillDate.ToString("yyyy-MM-dd"));
            parms.Add("totalAmount", flashinfo.TotalAmount);
            parms.Add("walletOption", flashinfo.walletOption);
            parms.Add("expireTime", DateTime.Now.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss"));
            // Besides the bill fields, the refresh sends the existing QrCodeId, and its expiry is
            // again five minutes from now.
            parms.Add("QrCodeId", flashinfo.QrCodeId);
            parms.Add("instMid", flashinfo.InstMid);
            parms.Add("requestTimestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            parms.Add("sign", CScanBUtil.MakeSign(parms, _baseinfo.AppKey, "UTF-8"));
            string jsonParam = Newtonsoft.Json.JsonConvert.SerializeObject(parms);
            string strResult = CScanBUtil.CreateHttpPostRequest(jsonParam, _baseinfo.QRUrl);
            Dictionary<string, string> parmsback = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(strResult);

            // Replies are handled as in RequsetQR. A failed signature leaves back unset, SUCCESS
            // fills the QR code and bill fields, and anything else gives Error.
            if (CScanBUtil.CheckSign(parmsback, _baseinfo.AppKey, "UTF-8"))
            {
                ResponseInfo ResInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseInfo>(strResult);
                if (ResInfo.errCode == "SUCCESS")
                {
                    back.Type = SuccessType.Success;
                    back.CupReserved = ResInfo.billQRCode;
                    back.Msg = ResInfo.errMsg;
                    back.RespTime = ResInfo.billDate;
                    back.OrderNumber = ResInfo.billNo;
                }
                else
                {
                    back.Type = SuccessType.Error;
                    back.Msg = ResInfo.errMsg;

                }
            }
            return back;
        }
        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="schinfo"></param>
        /// <returns></returns>
        public CallBackInfo SchQR(QRSch schinfo)
        {
            CallBackInfo back = new CallBackInfo();
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("msgSrc", _baseinfo.MsgSrc);
            parms.Add("msgType", CScanBMsgType.query);
            parms.Add("mid", schinfo.Mid);
            parms.Add("tid", schinfo.Tid);
            parms.Add("billDate", schinfo.BillDate.ToString("yyyy-MM-dd"));
            parms.Add("billNo", schinfo.BillNo);
            parms.Add("instMid", schinfo.InstMid);
            parms.Add("requestTimestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            parms.Add("sign", CScanBUtil.MakeSign(parms, _baseinfo.AppKey, "UTF-8"));
            string jsonParam = Newtonsoft.Json.JsonConvert.SerializeObject(parms);
            // Queries are posted to PayInfoQueryAddr, not to QRUrl.
            string strResult = CScanBUtil.CreateHttpPostRequest(jsonParam, _baseinfo.PayInfoQueryAddr);
            // Unlike the other calls, the dictionary for the signature check is built by
            // CScanBUtil.ParseMultiJsonObject, while the typed read below still uses the raw text.
            Dictionary<string, string> parmsback = CScanBUtil.ParseMultiJsonObject(strResult);

            if (CScanBUtil.CheckSign(parmsback, _baseinfo.AppKey, "UTF-8"))
            {
                ResponseInfo ResInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseInfo>(strResult);
                // SUCCESS with billStatus PAID gives Success. SUCCESS with UNPAID or any other
                // status gives Fail with the status in Msg. ORDER_PROCESSING gives Fail with
                // errMsg, and any other errCode gives Error with Msg left unset.
                if (ResInfo.errCode == "SUCCESS")
                {
                    if (ResInfo.billStatus == "PAID")
                    {
                        back.Type = SuccessType.Success;
                        back.CupReserved = ResInfo.billQRCode;
                        back.Msg = ResInfo.billStatus;
                        back.RespTime = ResInfo.billDate;
                        back.OrderNumber = ResInfo.billNo;
                    }
                    else if (ResInfo.billStatus == "UNPAID")
                    {
                        back.Type = SuccessType.Fail;
                        back.CupReserved = ResInfo.billQRCode;
                        back.Msg = ResInfo.billStatus;
                        back.RespTime = ResInfo.billDate;
                        back.OrderNumber = ResInfo.billNo;
                    }
                    else
                    {
                        back.Type = SuccessType.Fail;
                        back.CupReserved = ResInfo.billQRCode;
                        back.Msg = ResInfo.billStatus;
                        back.RespTime = ResInfo.billDate;
                        back.OrderNumber = ResInfo.billNo;
                    }

                }
                else if (ResInfo.errCode == "ORDER_PROCESSING")
                {
                    back.Type = SuccessType.Fail;
                    back.Msg = ResInfo.errMsg;
                }
                else
                {
                    back.Type = SuccessType.Error;
                }
            }
            return back;
        }
        /// <summary>
        /// 关闭订单
        /// </summary>
        /// <param name="closeinfo"></param>
        /// <returns></returns>
        public CallBackInfo CloseQR(QRClose closeinfo)
        {
            // Closing is keyed by qrCodeId, and no bill number or bill date is sent.
            CallBackInfo back = new CallBackInfo();
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("msgSrc", _baseinfo.MsgSrc);
            parms.Add("msgType", CScanBMsgType.closeQRCode);
            parms.Add("requestTimestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            parms.Add("mid", closeinfo.Mid);
            parms.Add("tid", closeinfo.Tid);
            parms.Add("qrCodeId", closeinfo.qrCodeId);
            parms.Add("instMid", closeinfo.InstMid);
            parms.Add("sign", CScanBUtil.MakeSign(parms, _baseinfo.AppKey, "UTF-8"));
            string jsonParam = Newtonsoft.Json.JsonConvert.SerializeObject(parms);
            string strResult = CScanBUtil.CreateHttpPostRequest(jsonParam, _baseinfo.QRUrl);
            Dictionary<string, string> parmsback = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(strResult);

            if (CScanBUtil.CheckSign(parmsback, _baseinfo.AppKey, "UTF-8"))
            {
                ResponseInfo ResInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseInfo>(strResult);
                if (ResInfo.errCode == "SUCCESS")
                {
                    back.Type = SuccessType.Success;
                    // On success, CupReserved holds the closed qrCodeId and RespTime holds the
                    // gateway's responseTimeStamp, while OrderNumber stays unset.
                    back.CupReserved = ResInfo.qrCodeId;
                    back.Msg = ResInfo.errMsg;
                    back.RespTime = ResInfo.responseTimeStamp;
                }
                else
                {
                    back.Type = SuccessType.Error;
                    back.Msg = ResInfo.errMsg;

                }
            }
            return back;
        }
        /// <summary>
        /// 退货
        /// </summary>
        /// <param name="refundinfo"></param>
        /// <returns></returns>
        public CallBackInfo QRRefund(QRRefund refundinfo)
        {
            CallBackInfo back = new CallBackInfo();
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("msgSrc", _baseinfo.MsgSrc);
            parms.Add("msgType", CScanBMsgType.refund);
            parms.Add("mid", refundinfo.Mid);
            parms.Add("tid", refundinfo.Tid);
            parms.Add("billDate", refundinfo.BillDate.ToString("yyyy-MM-dd"));
            // The refund's billNo is the original order's refundinfo.BillNo.
            parms.Add("billNo", refundinfo.BillNo);
            parms.Add("instMid", refundinfo.InstMid);
            // RefundAmount is passed on as the caller's string, with no formatting here.
            parms.Add("refundAmount", refundinfo.RefundAmount);
            parms.Add("requestTimestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            parms.Add("sign", CScanBUtil.MakeSign(parms, _baseinfo.AppKey, "UTF-8"));
            string jsonParam = Newtonsoft.Json.JsonConvert.SerializeObject(parms);
            string strResult = CScanBUtil.CreateHttpPostRequest(jsonParam, _baseinfo.QRUrl);
            Dictionary<string, string> parmsback = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(strResult);

            // Replies are handled as in RequsetQR, including returning an unset CallBackInfo when
            // the signature fails.
            if (CScanBUtil.CheckSign(parmsback, _baseinfo.AppKey, "UTF-8"))
            {
                ResponseInfo ResInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseInfo>(strResult);
                if (ResInfo.errCode == "SUCCESS")
                {
                    back.Type = SuccessType.Success;
                    back.CupReserved = ResInfo.billQRCode;
                    back.Msg = ResInfo.errMsg;
                    back.RespTime = ResInfo.billDate;
                    back.OrderNumber = ResInfo.billNo;
                }
                else
                {
                    back.Type = SuccessType.Error;
                    back.Msg = ResInfo.errMsg;

                }
            }
            return back;
        }
        /// <summary>
        /// 获取POST信息
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public CallBackInfo CScanB_GetPost(HttpContext context)
        {
            CallBackInfo back = new CallBackInfo();
            // Only a POST is read; any other method returns Fail with the no-payment-info message.
            if (context.Request.HttpMethod == "POST")
            {
                Dictionary<string, string> parms = new Dictionary<string, string>();
                System.Collections.Specialized.NameValueCollection arr = context.Request.Form;
                String[] keys = arr.AllKeys;
                for (int i = 0; i < keys.Length; i++)
                {
                    parms.Add(keys[i], context.Request.Form[keys[i]]);

                }
                // The indexer throws KeyNotFoundException when respCode is absent, and this read
                // happens before the signature check.
                string RespCode = parms["respCode"];
                //验证签名
                if (CScanBUtil.CheckSign(parms,_baseinfo.AppKey, "UTF-8"))
                {
                    // Each field read below must be present, or the indexer throws. totalAmount
                    // must parse as an int ("1200" gives 1200) and payTime as a date, or Convert
                    // throws.
                    back.Msg = parms["payDetail"];
                    back.CupReserved = parms["billQRCode"];
                    back.CupReserved2 = parms["targetSys"];
                    back.OrderAmount = Convert.ToInt32(parms["totalAmount"]);
                    back.Type = SuccessType.Success;
                    back.OrderNumber = parms["billNo"];
                    back.Qid = parms["merOrderId"];
                    back.RespTime = Convert.ToDateTime(parms["payTime"]);

                }
                else
                {
                    // On a failed check, the received parameters are logged and Fail is returned
                    // with no bill fields.
                    log.Info("验证签名参数", parms);
                    back.Type = SuccessType.Fail;
                    back.Msg = "验证签名失败";
                }
            }
            else
            {
                back.Type = SuccessType.Fail;
                back.Msg = "未获取到付款信息";
            }
            return back;
        }
        /// <summary>
        /// 请求通知 银联扫码回调
        /// </summary>
        /// <param name="successFlag"></param>
        /// <param name="rMsg"></param>
        public void NotifyAlipayProcessResult(bool successFlag, string rMsg)
        {
            System.Collections.Generic.Dictionary<string, string> ret = new System.Collections.Generic.Dictionary<string, string>();
            // A true successFlag writes SUCCESS and a false one writes FAILED, straight into
            // HttpContext.Current's response, so this must run inside a request.
            string retCode = successFlag ? "SUCCESS" : "FAILED";
            System.Web.HttpContext.Current.Response.Write(retCode);
        }
    }
}
