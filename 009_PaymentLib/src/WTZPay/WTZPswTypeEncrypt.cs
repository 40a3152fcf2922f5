/*
 * Defines the code tables and merchant settings for a card-payment gateway, and WTZPays, which
 * turns a WTZPayInfo or WTZSchInfo into a flat field dictionary. WTZPays encrypts the card number
 * and customer details with WTZUtil and signs the fields with B2BUtil.Sign. It then either posts
 * them to a gateway URL or renders an auto-submit HTML form. Each posted reply, and each incoming
 * form POST in WTZPay_GetPost, is checked with B2BUtil.Validate against the certificates in
 * WTZBaseInfo before its fields are copied into a CallBackInfo. Every method reads the one
 * WTZBaseInfo given to the constructor, so it must be filled in before any call.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
namespace PaymentLib.WTZPay
{
    #region 类型
    /// <summary>
    /// 交易类型
    /// </summary>
    public class WTZ_txnType
    {
        public const string Open = "79";//个人开通、解绑
        public const string Consume = "01"; //消费
        public const string Refund = "04"; //退货
        public const string Query = "00";  //查询
        public const string QueryOpen = "78";//开通查询
    }
    /// <summary>
    /// 接入产品类型
    /// </summary>
    public class WTZ_bizType
    {
        /// <summary>
        /// WTZPays does not read these constants itself; the caller puts one into the BizType of
        /// the WTZPayInfo or WTZSchInfo it passes in.
        /// </summary>
        public const string Consume = "000301"; //消费
        public const string Query = "000000"; //消费查询
    }
    /// <summary>
    /// 渠道类型
    /// </summary>
    public class WTZ_ChannelType
    {
        /// <summary>
        /// WTZOpenAndPay, WTZPay and WTZSms use the caller's ChannelType only when
        /// WTZBaseInfo.ChannelType is null or empty.
        /// </summary>
        public const string Web = "07"; //pc
        public const string Mobile = "08"; //手机
    }
    #endregion

    /// <summary>
    /// Merchant-level settings shared by every request of one WTZPays instance; nothing here is
    /// checked, so a null or empty value is copied into the request fields as it is.
    /// </summary>
    public class WTZBaseInfo
    {
        /// <summary>
        /// 新版本号
        /// </summary>
        private string _version;
        /// <summary>
        /// Copied into the "version" field of every request this library builds.
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        /// <summary>
        /// 前台通知地址
        /// </summary>
        private string _frontUrl;
        /// <summary>
        /// Sent as "frontUrl" by WTZOpenAndPay and WTZPay; the other requests leave it out.
        /// </summary>
        public string FrontUrl
        {
            get { return _frontUrl; }
            set { _frontUrl = value; }
        }
        /// <summary>
        /// 前台交易地址
        /// </summary>
        private string _frontTransUrl;
        /// <summary>
        /// The backing fields here are per-instance, so setting them on one instance does not
        /// change them for any other instance.
        /// </summary>
        public string FrontTransUrl
        {
            get { return _frontTransUrl; }
            set { _frontTransUrl = value; }
        }
        /// <summary>
        /// 字符集编码
        /// </summary>
        private string _encoding;
        /// <summary>
        /// Sent only as the "encoding" field; WTZPays always encrypts, signs, posts and validates
        /// with UTF-8, whatever this value says.
        /// </summary>
        public string Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }
        /// <summary>
        /// 渠道类型
        /// </summary>
        private string _channelType;
        /// <summary>
        /// WTZOpenQuery and WTZSch send this value as it is, even when empty; the other three
        /// request methods fall back to the caller's ChannelType in that case.
        /// </summary>
        public string ChannelType
        {
            get { return _channelType; }
            set { _channelType = value; }
        }
        /// <summary>
        /// 商户号码(请改成自己的商户号),必须存在否则会报错“商家号不存在”
        /// </summary>
        private string _merId;
        public string MerId
        {
            get { return _merId; }
            set { _merId = value; }
        }
        /// <summary>
        /// 后台通知地址
        /// </summary>
        private string _backUrl;
        /// <summary>
        /// Sent as "backUrl" by WTZOpenAndPay and WTZPay only.
        /// </summary>
        public string BackUrl
        {
            get { return _backUrl; }
            set { _backUrl = value; }
        }
        /// <summary>
        /// 签名证书路径
        /// </summary>
        private string _signCertPath;
        /// <summary>
        /// Used both for signing every request and, in ParseCustomerInfo, for decrypting the
        /// encryptedInfo part of a reply.
        /// </summary>
        public string SignCertPath
        {
            get { return _signCertPath; }
            set { _signCertPath = value; }
        }
        /// <summary>
        /// 签名证书密码
        /// </summary>
        private string _signCertPwd;
        public string SignCertPwd
        {
            get { return _signCertPwd; }
            set { _signCertPwd = value; }
        }

        /// <summary>
        /// 验签证书目录
        /// </summary>
        private string _validateCertDir;
        /// <summary>
        /// Passed to B2BUtil.Validate together with RootCert and MiddleCert on every reply and
        /// callback.
        /// </summary>
        public string ValidateCertDir
        {
            get { return _validateCertDir; }
            set { _validateCertDir = value; }
        }
        /// <summary>
        /// 加密证书路径
        /// </summary>
        private string _encryptCert;
        /// <summary>
        /// WTZUtil loads this certificate once into a static cache, so changing the path after the
        /// first encryption has no effect in the same process.
        /// </summary>
        public string EncryptCert
        {
            get { return _encryptCert; }
            set { _encryptCert = value; }
        }
        /// <summary>
        /// 中级证书路径
        /// </summary>
        private string _middleCert;
        public string MiddleCert
        {
            get { return _middleCert; }
            set { _middleCert = value; }
        }
        /// <summary>
        /// 根证书路径
        /// </summary>
        private string _rootCert;
        public string RootCert
        {
            get { return _rootCert; }
            set { _rootCert = value; }
        }
        /// <summary>
        /// 查询交易地址
        /// </summary>
        private string _singleQueryUrl;
        /// <summary>
        /// Target of WTZSch only; the other server-to-server requests go to BackTransUrl.
        /// </summary>
        public string SingleQueryUrl
        {
            get { return _singleQueryUrl; }
            set { _singleQueryUrl = value; }
        }
        private string _backTransUrl;
        /// <summary>
        /// Target of the server-to-server posts in WTZOpenQuery, WTZPay and WTZSms.
        /// </summary>
        public string BackTransUrl
        {
            get { return _backTransUrl; }
            set { _backTransUrl = value; }
        }

    }
    public class WTZPays : PayBase
    {
        /// <summary>
        /// Set once by the constructor and never replaced; a null info is not rejected here and
        /// fails at the first request.
        /// </summary>
        private WTZBaseInfo _baseInfo = null;
        public WTZPays(WTZBaseInfo info)
        {
            _baseInfo = info;
        }

        /// <summary>
        ///默认支付，开通与支付支付方式有关，请不要调用这个函数构成直接支付。
        ///判断是否开通
        /// </summary>
        public CallBackInfo WTZOpenQuery(WTZPayInfo info)
        {
            CallBackInfo cbi = new CallBackInfo();
            Dictionary<string, string> rqData = new Dictionary<string, string>();

            rqData["version"] = _baseInfo.Version;
            rqData["encoding"] = _baseInfo.Encoding;
            rqData["signMethod"] = info.SignMethod;
            rqData["bizType"] = info.BizType;//
            // txnTime is formatted as 14 digits, yyyyMMddHHmmss; a time of 09:05:03 makes the last
            // six digits 090503.
            rqData["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");
            rqData["txnType"] = info.TxnType;
            rqData["txnSubType"] = info.TxnSubType;
            rqData["accessType"] = info.AccessType.ToString();
            // The card number is RSA-encrypted with the public key of the encryption certificate
            // and Base64-encoded; encryptCertId below names that certificate's serial number.
            rqData["accNo"] = WTZUtil.EncryptData(info.accNo, _baseInfo.EncryptCert, System.Text.Encoding.UTF8);
            rqData["merId"] = _baseInfo.MerId;
            rqData["orderId"] = info.OrderId;
            rqData["channelType"] = _baseInfo.ChannelType;
            rqData["encryptCertId"] = WTZUtil.GetEncryptCertId(_baseInfo.EncryptCert);

            // Sign runs only after every field is set; a field added after this call would be
            // posted without having been passed to Sign.
            PaymentLib.UnionPayB2B.B2BUtil.Sign(rqData, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, System.Text.Encoding.UTF8);


            // An empty dictionary from Post is treated as a failed request in the else branch
            // below.
            Dictionary<string, string> resData = PaymentLib.UnionPayB2B.B2BUtil.Post(rqData, _baseInfo.BackTransUrl, System.Text.Encoding.UTF8);
            if (resData.Count != 0)
            {
                // respCode is read with a fallback to an empty string, so a reply without it gives
                // Fail instead of throwing.
                string respCode = (resData.ContainsKey("respCode") ? resData["respCode"] : "");
                if (PaymentLib.UnionPayB2B.B2BUtil.Validate(resData, _baseInfo.ValidateCertDir, _baseInfo.RootCert, _baseInfo.MiddleCert, System.Text.Encoding.UTF8))
                {
                    //成功 已开通:00                     
                    cbi.Type = respCode == "00" ? SuccessType.Success : SuccessType.Fail; ;
                    if (cbi.Type == SuccessType.Success)//验证成功
                    {
                        //客户信息
                        cbi.OrderNumber = resData["orderId"];
                        cbi.Msg = "已开通银联全渠道支付";
                        if (resData.ContainsKey("customerInfo"))
                        {
                            // The customerInfo field is Base64-decoded and, if it carries
                            // encryptedInfo, decrypted with the signing certificate's private key
                            // before the keys below are read.
                            Dictionary<string, string> customerInfo = WTZUtil.ParseCustomerInfo(resData["customerInfo"], _baseInfo.SignCertPath, _baseInfo.SignCertPwd, System.Text.Encoding.UTF8);
                            //手机号
                            if (customerInfo.ContainsKey("phoneNo"))
                            {
                                string _phoneNo = customerInfo["phoneNo"];
                                // CallBackInfo has no phone, ID or name fields, so CupReserved,
                                // CupReserved2 and VoucherNo carry them.
                                cbi.CupReserved = _phoneNo;//客户银联保留手机号
                            }
                            //身份证
                            if (customerInfo.ContainsKey("certifId"))
                            {
                                string _certifId = customerInfo["certifId"];
                                cbi.CupReserved2 = _certifId;//客户身份证

                            }
                            if (customerInfo.ContainsKey("customerNm"))
                            {
                                string _customerNm = customerInfo["customerNm"];
                                cbi.VoucherNo = _customerNm;//客户姓名
                            }
                        }
                    }
                    else if ("77" == respCode)
                    {
                        cbi.Type = SuccessType.Fail;
                        cbi.Msg = "未开通开通银联全渠道支付";
                    }

                    else cbi.Msg = "其他错误,返回报文=[" + resData + "]";
                }
                else { cbi.Type = SuccessType.Error; cbi.Msg = "商户端验证返回报文签名失败,返回报文=[" + resData + "]"; }

            }
            else { cbi.Type = SuccessType.Error; cbi.Msg = "请求失败,返回报文=[" + resData + "]"; }
            // Only non-success replies are logged, through the log inherited from PayBase.
            if (cbi.Type != SuccessType.Success)
            {
                log.Info("WTZPay返回结果", resData);
            }
            return cbi;
        }
        /// <summary>
        /// 开通并支付
        /// </summary>
        /// <returns></returns>
        public string WTZOpenAndPay(WTZPayInfo info)
        {
            Dictionary<string, string> paySetRequestData = new Dictionary<string, string>();
            // The timeout is 15 minutes after the local clock; built at 14:00:00, the value ends
            // in 141500.
            paySetRequestData["payTimeout"] = DateTime.Now.AddMinutes(15).ToString("yyyyMMddHHmmss");
            paySetRequestData["merId"] = _baseInfo.MerId;
            paySetRequestData["orderId"] = info.OrderId;
            paySetRequestData["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");
            paySetRequestData["txnAmt"] = info.TxnAmt;
            paySetRequestData["accNo"] = WTZUtil.EncryptData(info.accNo, _baseInfo.EncryptCert, System.Text.Encoding.UTF8);
            paySetRequestData["version"] = _baseInfo.Version;        //版本号
            paySetRequestData["encoding"] = _baseInfo.Encoding;      //编码方式
            paySetRequestData["signMethod"] = info.SignMethod;    //签名方法
            // 156 is the ISO 4217 numeric code for CNY, the same code WTZPay_GetPost maps to
            // CurrencyType.CNY.
            paySetRequestData["currencyCode"] = "156"; //交易币种
            paySetRequestData["txnType"] = info.TxnType;//交易类型
            paySetRequestData["txnSubType"] = info.TxnSubType;//交易类型
            paySetRequestData["bizType"] = info.BizType;//业务类型
            paySetRequestData["accessType"] = info.AccessType.ToString();//接入类型
            paySetRequestData["encryptCertId"] = WTZUtil.GetEncryptCertId(_baseInfo.EncryptCert);
            // The merchant-wide channel type takes priority; the caller's value is used only when
            // that one is null or empty.
            paySetRequestData["channelType"] = String.IsNullOrEmpty(_baseInfo.ChannelType) ? info.ChannelType : _baseInfo.ChannelType;  //渠道类型
            paySetRequestData["frontUrl"] = _baseInfo.FrontUrl;  //前台通知地址 ，控件接入方式无作用
            paySetRequestData["backUrl"] = _baseInfo.BackUrl;  //后台通知地址                         
            PaymentLib.UnionPayB2B.B2BUtil.Sign(paySetRequestData, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, System.Text.Encoding.UTF8);

            // No network call is made here: the returned HTML form posts the signed fields to
            // FrontTransUrl from the customer's browser, so this method does not learn the
            // outcome.
            string _html = UnionPayLib.SDKUtil.CreateAutoSubmitForm(_baseInfo.FrontTransUrl, paySetRequestData, System.Text.Encoding.UTF8);

            return _html;
        }
        /// <summary>
        ///默认扣款交易，，开通与支付支付方式有关，请不要调用这个函数构成直接支付
        /// </summary>
        public CallBackInfo WTZPay(WTZPayInfo info)
        {
            CallBackInfo cbi = new CallBackInfo();
            Dictionary<string, string> rqData = new Dictionary<string, string>();
            rqData["merId"] = _baseInfo.MerId;
            rqData["orderId"] = info.OrderId;
            rqData["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");
            rqData["txnAmt"] = info.TxnAmt;
            //直接支付的客户信息域
            Dictionary<string, string> customerInfoMap = new Dictionary<string, string>();
            customerInfoMap["phoneNo"] = info.phoneNo;//手机号，示例2
            customerInfoMap["smsCode"] = info.smsCode; //短信验证码，示例3
            //有上送customerInfo域
            rqData["accNo"] = WTZUtil.EncryptData(info.accNo, _baseInfo.EncryptCert, System.Text.Encoding.UTF8);
            rqData["customerInfo"] = WTZUtil.GetCustomerInfoWithEncrypt(customerInfoMap, _baseInfo.EncryptCert, System.Text.Encoding.UTF8);
            rqData["version"] = _baseInfo.Version;        //版本号
            rqData["encoding"] = _baseInfo.Encoding;      //编码方式
            rqData["signMethod"] = info.SignMethod;    //签名方法
            rqData["currencyCode"] = "156"; //交易币种
            rqData["txnType"] = info.TxnType;//交易类型
            rqData["txnSubType"] = info.TxnSubType;//交易类型
            rqData["bizType"] = info.BizType;//业务类型
            rqData["accessType"] = info.AccessType.ToString();//接入类型
            rqData["encryptCertId"] = WTZUtil.GetEncryptCertId(_baseInfo.EncryptCert);
            rqData["channelType"] = String.IsNullOrEmpty(_baseInfo.ChannelType) ? info.ChannelType : _baseInfo.ChannelType;  //渠道类型
            rqData["frontUrl"] = _baseInfo.FrontUrl;  //前台通知地址 ，控件接入方式无作用
            rqData["backUrl"] = _baseInfo.BackUrl;  //后台通知地址
            PaymentLib.UnionPayB2B.B2BUtil.Sign(rqData, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, System.Text.Encoding.UTF8);
            Dictionary<string, string> resData = PaymentLib.UnionPayB2B.B2BUtil.Post(rqData, _baseInfo.BackTransUrl, System.Text.Encoding.UTF8);

            if (resData.Count != 0)
            {
                if (PaymentLib.UnionPayB2B.B2BUtil.Validate(resData, _baseInfo.ValidateCertDir, _baseInfo.RootCert, _baseInfo.MiddleCert, System.Text.Encoding.UTF8))
                {
                    // Every reply that passes validation is logged, whatever its result code.
                    log.Woring("个人快捷支付银行返回信息:", resData);
                    // The indexer needs respCode in the reply; without it a KeyNotFoundException
                    // is thrown.
                    string _respCode = resData["respCode"];

                    if ("00" == _respCode)//00
                    {

                        cbi.Type = SuccessType.Success;
                        // txnAmt is parsed as an integer, so "1000" gives 1000; a non-numeric
                        // value throws a FormatException.
                        cbi.OrderAmount = Convert.ToInt32(resData["txnAmt"]);
                        cbi.OrderNumber = resData["orderId"];
                        cbi.Qid = resData["queryId"];
                        // txnTime must match yyyyMMddHHmmss exactly, or ParseExact throws a
                        // FormatException.
                        cbi.RespTime = DateTime.ParseExact(resData["txnTime"], "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else if ("03" == _respCode
                        || "04" == _respCode
                        || "05" == _respCode)
                    {
                        cbi.Type = SuccessType.Wait;
                        cbi.Msg = "请等待";
                    }
                    else
                    {
                        cbi.Type = SuccessType.Error;
                        cbi.Msg = "支付未成功,返回报文=[" + resData + "]";
                    }

                }
                else
                {
                    // When the signature check fails, only the message is set from respMsg and
                    // Type keeps the default of a new CallBackInfo.
                    cbi.Msg = resData["respMsg"];
                }
            }
            else
            {
                cbi.Msg = "请求失败";
            }
            return cbi;


        }
        /// <summary>
        /// 发送短信验证码
        /// </summary>
        public CallBackInfo WTZSms(WTZPayInfo info)
        {

            CallBackInfo cbi = new CallBackInfo();
            Dictionary<string, string> rqData = new Dictionary<string, string>();
            rqData["merId"] = _baseInfo.MerId;
            rqData["orderId"] = info.OrderId;
            rqData["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");
            rqData["txnAmt"] = info.TxnAmt;

            //客户信息域
            Dictionary<string, string> customerInfoMap = new Dictionary<string, string>();
            // Only the phone number is sent, and GetCustomerInfoWithEncrypt moves it into the
            // encrypted part.
            customerInfoMap["phoneNo"] = info.phoneNo;//手机号 
            rqData["accNo"] = WTZUtil.EncryptData(info.accNo, _baseInfo.EncryptCert, System.Text.Encoding.UTF8);
            rqData["customerInfo"] = WTZUtil.GetCustomerInfoWithEncrypt(customerInfoMap, _baseInfo.EncryptCert, System.Text.Encoding.UTF8);
            rqData["version"] = _baseInfo.Version;        //版本号
            rqData["encoding"] = _baseInfo.Encoding;      //编码方式
            rqData["signMethod"] = info.SignMethod;    //签名方法
            rqData["currencyCode"] = "156"; //交易币种
            // The SMS request always uses txnType 77 and txnSubType 02; the caller's TxnType and
            // TxnSubType are ignored here.
            rqData["txnType"] = "77";//交易类型
            rqData["txnSubType"] = "02";//交易类型
            rqData["bizType"] = info.BizType;//业务类型
            rqData["accessType"] = info.AccessType.ToString();//接入类型
            rqData["encryptCertId"] = WTZUtil.GetEncryptCertId(_baseInfo.EncryptCert);
            rqData["channelType"] = String.IsNullOrEmpty(_baseInfo.ChannelType) ? info.ChannelType : _baseInfo.ChannelType;  //渠道类型

            PaymentLib.UnionPayB2B.B2BUtil.Sign(rqData, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, System.Text.Encoding.UTF8);
            Dictionary<string, string> resData = PaymentLib.UnionPayB2B.B2BUtil.Post(rqData, _baseInfo.BackTransUrl, System.Text.Encoding.UTF8);

            if (resData.Count != 0)
            {
                if (PaymentLib.UnionPayB2B.B2BUtil.Validate(resData, _baseInfo.ValidateCertDir, _baseInfo.RootCert, _baseInfo.MiddleCert, System.Text.Encoding.UTF8))
                {
                    string _respCode = resData["respCode"];
                    // On success the reply's amount and order number are copied; a non-numeric
                    // txnAmt throws as in WTZPay.
                    if ("00" == _respCode)//00
                    {
                        cbi.Type = SuccessType.Success;
                        cbi.OrderAmount = Convert.ToInt32(resData["txnAmt"]);
                        cbi.OrderNumber = resData["orderId"];
                    }
                    else
                    {
                        cbi.Type = SuccessType.Error;
                        cbi.Msg = "失败,返回报文=[" + resData + "]";
                    }
                }
                else
                {
                    // As in WTZPay, a failed signature check sets only the message, leaving Type
                    // at its default.
                    cbi.Msg = resData["respMsg"];
                }
            }
            else
            {
                cbi.Msg = "请求失败";
            }
            return cbi;
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        public CallBackInfo WTZSch(WTZSchInfo info)
        {
            CallBackInfo cbi = new CallBackInfo();

            Dictionary<string, string> rqData = new Dictionary<string, string>();
            rqData["version"] = _baseInfo.Version;        //版本号
            rqData["encoding"] = _baseInfo.Encoding;      //编码方式
            rqData["signMethod"] = info.SignMethod;    //签名方法
            rqData["bizType"] = info.BizType;//业务类型
            rqData["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");//订单发送时间
            rqData["txnType"] = info.TxnType;//交易类型
            rqData["txnSubType"] = info.TxnSubType;//交易类型
            rqData["accessType"] = info.AccessType.ToString();//接入类型
            rqData["merId"] = _baseInfo.MerId;
            rqData["orderId"] = info.OrderId;
            rqData["channelType"] = _baseInfo.ChannelType;
            PaymentLib.UnionPayB2B.B2BUtil.Sign(rqData, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, System.Text.Encoding.UTF8);

            // Unlike the other requests, the query carries no card number, customer information or
            // encryptCertId.
            Dictionary<string, string> resData = PaymentLib.UnionPayB2B.B2BUtil.Post(rqData, _baseInfo.SingleQueryUrl, System.Text.Encoding.UTF8);
            if (resData.Count != 0)
            {
                // The outcome comes from origRespCode, not respCode, so a reply without
                // origRespCode counts as Fail once validated.
                string respCode = resData.ContainsKey("origRespCode") ? resData["origRespCode"] : "";
                if (PaymentLib.UnionPayB2B.B2BUtil.Validate(resData, _baseInfo.ValidateCertDir, _baseInfo.RootCert, _baseInfo.MiddleCert, System.Text.Encoding.UTF8))
                {
                    //成功:00 
                    cbi.Type = respCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    // orderId is read for every validated reply, so a reply missing it throws even
                    // when the query itself failed.
                    cbi.OrderNumber = resData["orderId"];
                    if (cbi.Type == SuccessType.Success)//验证成功
                    {
                        cbi.Qid = resData["queryId"];
                        cbi.OrderAmount = Convert.ToInt32(resData["txnAmt"]);
                        // reqReserved is copied only when present; otherwise CupReserved becomes
                        // an empty string.
                        cbi.CupReserved = resData.ContainsKey("reqReserved") ? resData["reqReserved"] : "";
                        cbi.RespTime = DateTime.ParseExact(resData["txnTime"], "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        cbi.Msg ="支付未成功,返回报文=[" + resData + "]";
                    }


                }
                else { cbi.Type = SuccessType.Error; cbi.Msg = "商户端验证返回报文签名失败,返回报文=[" + resData + "]"; }

            }
            else { cbi.Type = SuccessType.Error; cbi.Msg = "请求失败,返回报文=[" + resData + "]"; }
            // Anything but Success is logged with the raw reply.
            if (cbi.Type != SuccessType.Success)
            {
                log.Info("UnionPayB2B返回结果", resData);
            }
            return cbi;
        }
        /// <summary>
        /// 回调方法
        /// </summary>
        public CallBackInfo WTZPay_GetPost(HttpContext context)
        {
            CallBackInfo cbi = new CallBackInfo();
            // Only a POST is processed; any other method returns Fail without reading the request.
            if (context.Request.HttpMethod == "POST")
            {
                Dictionary<string, string> respParam = new Dictionary<string, string>();
                NameValueCollection coll = context.Request.Form;

                // Every form field is copied into a dictionary, because Validate and the lookups
                // below work on a Dictionary, not a NameValueCollection.
                String[] requestItem = coll.AllKeys;
                for (int i = 0; i < requestItem.Length; i++)
                {
                    respParam.Add(requestItem[i], context.Request.Form[requestItem[i]]);
                }

                // respCode is read before validation, so a POST without it throws rather than
                // returning Fail.
                String respCode = respParam["respCode"];

                if (PaymentLib.UnionPayB2B.B2BUtil.Validate(respParam, _baseInfo.ValidateCertDir, _baseInfo.RootCert, _baseInfo.MiddleCert, System.Text.Encoding.UTF8))//再验证签名
                {
                    cbi.Msg = "[" + respCode + "]" + respParam["respMsg"];
                    cbi.OrderAmount = Convert.ToInt32(respParam["settleAmt"]);
                    // Only "156" maps to CNY; every other settlement currency code is reported as
                    // USD.
                    cbi.OrderCurrency = respParam["settleCurrencyCode"] == "156" ? CurrencyType.CNY : CurrencyType.USD;//币种
                    cbi.OrderNumber = respParam["orderId"];
                    cbi.Qid = respParam["queryId"];
                    cbi.RespTime = DateTime.ParseExact(respParam["txnTime"], "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                    // The fields above are filled whatever respCode is; only Type tells success
                    // ("00") from failure.
                    cbi.Type = respCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    cbi.CupReserved = respParam.ContainsKey("reserved") ? respParam["reserved"] : "";
                }
                else {
                    log.Info("验证签名参数", respParam);
                    cbi.Type = SuccessType.Fail;
                    cbi.Msg = "验证签名失败"; 
                }
            }
            else
            { 
                cbi.Type = SuccessType.Fail;
                cbi.Msg = "未获取到付款信息"; 
            }
            return cbi;
        }
    }

}
