// Stand-in for the TELVOTIX CRM platform API (the server behind ICrmLib.TelvotixBLL, configured as
// CrmAppServerPlatform.Configsever.Crmurl, and behind TELVOTIXManager's gift cards as Configsever_mzk.Crmurl).
// A POST to any path with ?op=TELVOTIX.CRM.VIP.<X> (or TELVOTIX.CRM.PARK.<X>)&verifycode=<MD5(secret + body + secret), upper case> and the body
// {"format":"json","timestamp":"...","data":{...}} answers {"RetCode","RetMsg","SubRetCode","data"}.
// It keeps the members, cards, points, coupons, coupon codes, payments, tickets, messages, park
// deductions and gift cards (sold, transferred, their bills) it is sent in memory and answers from them.
// The secret is Secret (default "crmsecret", the CRM服务 and MZK服务 key of App_Data/settings.sql); a wrong verifycode answers RetCode "1", an unknown member RetCode "3" "未找到该会员".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class CrmStandIn : StandInServer
    {
        public string Secret = "crmsecret";

        /// <summary>Every request seen: op and data, in order.</summary>
        public readonly List<KeyValuePair<string, JObject>> Received = new List<KeyValuePair<string, JObject>>();

        // 卡类型：类型, 名称, 免费停车时长, 升级消费额
        private static readonly object[][] CardTypes =
        {
            new object[] { 1, "普通卡", 2.0, 0.0 }, new object[] { 2, "银卡", 3.0, 5000.0 }, new object[] { 3, "金卡", 4.0, 20000.0 }
        };
        private const double PointOfHour = 100, SaleMoneyOfHour = 100, LimitHours = 3;

        private class Member
        {
            public int vipId; public string vipCode, mobile, vipName, unionid, birthday, address, email, storecode;
            public int vipCardType = 1, gender, idcard_type, isPremium; public string idCardCode, eName, idValidDate, idBeginDate;
            public double validPoint, balance, cardCost, freeUsed; public string jkrq, payDate = "", payValidDate = "";
            public List<string> plates = new List<string>();
        }
        private class Rec { public int id, vipId, status; public string date, kind, code, name, store, begin, end, note, order; public double money, cent, amount; }
        // 礼品卡：Status 0 正常，-2 转赠中（bill 为转赠单号）
        private class GiftCard { public int CardId, CardTypeId, Status, bill; public string CardCode, CardTypeName, validDate, order; public double Balance; public List<Rec> bills = new List<Rec>(); }

        private readonly List<Member> _members = new List<Member>();
        private readonly List<GiftCard> _giftCards = new List<GiftCard>();
        private readonly Dictionary<int, JObject> _giftSells = new Dictionary<int, JObject>();
        private readonly List<Rec> _cents = new List<Rec>(), _sales = new List<Rec>(), _coupons = new List<Rec>(), _codes = new List<Rec>(),
            _cash = new List<Rec>(), _tickets = new List<Rec>(), _messages = new List<Rec>(), _parks = new List<Rec>(), _trans = new List<Rec>();
        // Ids go on from the clock (1000 a second), so a restarted stand-in gives no id that the program's tables already hold.
        private int _seq = (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 1000000) * 1000;

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            string op = request.QueryString["op"] ?? "";
            string sign;
            using (var md5 = MD5.Create())
                sign = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(Secret + body + Secret)).Select(b => b.ToString("X2")));
            if (!string.Equals(sign, request.QueryString["verifycode"], StringComparison.Ordinal))
                return Fail("1", "签名错误");
            JObject d;
            try { d = (JObject)JObject.Parse(body)["data"]; }
            catch (Exception) { return Fail("2", "格式非法"); }
            if (d == null) return Fail("3", "请求参数非法");
            lock (_members)
            {
                Received.Add(new KeyValuePair<string, JObject>(op, d));
                try { return Ok(Dispatch(op.Replace("TELVOTIX.CRM.", ""), d)); }
                catch (CrmError e) { return Fail("3", e.Message); }
            }
        }

        private class CrmError : Exception { public CrmError(string m) : base(m) { } }

        private static string Ok(object data) =>
            JsonConvert.SerializeObject(new { RetCode = "0", RetMsg = "", SubRetCode = "0", SubRetMsg = "", timestamp = DateTime.Now.ToString("yyyyMMddHHmmss"), data });

        private static string Fail(string code, string msg) =>
            JsonConvert.SerializeObject(new { RetCode = code, RetMsg = msg, SubRetCode = code, SubRetMsg = msg, timestamp = DateTime.Now.ToString("yyyyMMddHHmmss") });

        private static string S(JObject d, string k) => (string)d[k] ?? "";
        private static int I(JObject d, string k) => d[k] == null || d[k].Type == JTokenType.Null || (string)d[k] == "" ? 0 : (int)d[k];
        private static double D(JObject d, string k) => d[k] == null || d[k].Type == JTokenType.Null || (string)d[k] == "" ? 0 : (double)d[k];
        private static string Now => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // 1 = 未过期（可用），0 = 已过期：the value the program reads
        private static int Usable(string end) => string.CompareOrdinal(end, DateTime.Now.ToString("yyyy-MM-dd")) < 0 ? 0 : 1;
        // A field sent empty leaves the member's value as it is.
        private static string Keep(JObject d, string k, string old) => S(d, k) != "" ? S(d, k) : old;

        private IEnumerable<Member> Find(int condType, string value)
        {
            switch (condType)
            {
                case 1: return _members.Where(m => m.vipId.ToString() == value);
                case 2: return _members.Where(m => m.vipCode == value);
                case 3: return _members.Where(m => m.mobile == value);
                default: return _members.Where(m => !string.IsNullOrEmpty(value) && m.unionid == value);
            }
        }

        private Member One(int condType, string value) => Find(condType, value).FirstOrDefault() ?? throw new CrmError("未找到该会员");
        private Member Vip(JObject d, string key = "vipId") => One(1, I(d, key).ToString());
        private static object[] TypeOf(int t) => CardTypes.FirstOrDefault(c => (int)c[0] == t) ?? CardTypes[0];

        private object Card(Member m)
        {
            var next = CardTypes.FirstOrDefault(c => (int)c[0] == m.vipCardType + 1);
            return new
            {
                m.vipId, m.vipCode, m.vipCardType, vipCardTypeName = TypeOf(m.vipCardType)[1], validDate = "2099-12-31", m.validPoint, m.mobile, m.vipName,
                m.jkrq, m.unionid, m.idCardCode, m.gender, m.birthday, m.address, m.email, m.storecode, status = "有效卡", m.balance,
                couponNum = _coupons.Count(c => c.vipId == m.vipId && c.money > 0) + _codes.Count(c => c.vipId == m.vipId && c.status == 1),
                curPeriodMoney = _sales.Where(s => s.vipId == m.vipId).Sum(s => s.money),
                nextvipType = next == null ? 0 : (int)next[0], nextvipTypeName = next == null ? "" : (string)next[1], m.isPremium, m.cardCost, m.payDate, m.payValidDate,
                TypeList = CardTypes.Select(c => new { vipType = c[0], vipTypeName = c[1], currentType = (int)c[0] == m.vipCardType ? 1 : 0 })
            };
        }

        private Rec AddCent(Member m, double cent, string kind, string store, string note, int billId = 0)
        {
            if (m.validPoint + cent < 0) throw new CrmError("积分不足");
            m.validPoint += cent;
            var r = new Rec { id = billId > 0 ? billId : ++_seq, vipId = m.vipId, date = Now, kind = kind, cent = cent, store = store, note = note };
            _cents.Add(r);
            return r;
        }

        private Rec AddCash(Member m, double money, string kind, string store, string note)
        {
            if (m.balance + money < 0) throw new CrmError("余额不足");
            m.balance += money;
            var r = new Rec { id = ++_seq, vipId = m.vipId, date = Now, kind = kind, money = money, amount = m.balance, store = store, note = note };
            _cash.Add(r);
            return r;
        }

        private GiftCard Gift(int id) => _giftCards.FirstOrDefault(c => c.CardId == id) ?? throw new CrmError("礼品卡不存在");
        private static object GiftCardInfo(GiftCard c) => new { c.CardId, c.CardCode, c.CardTypeId, c.CardTypeName, c.Balance, c.validDate, c.Status };

        private Rec Code(string code) => _codes.FirstOrDefault(c => c.code == code) ?? throw new CrmError("券码不存在:" + code);

        private Rec UseCode(string code, int vipId, string order)
        {
            var c = Code(code);
            if (c.status != 1 || (vipId > 0 && c.vipId != vipId)) throw new CrmError("券码不可用:" + code);
            c.status = 3; c.order = order;
            return c;
        }

        private object Register(JObject d)
        {
            if (_members.Any(m => m.mobile == S(d, "mobile"))) throw new CrmError("该手机号已注册会员");
            int id = ++_seq;
            var m = new Member
            {
                vipId = id, vipCode = "V" + id.ToString("D8"), mobile = S(d, "mobile"), vipName = S(d, "vipName"), birthday = S(d, "birthday"),
                gender = I(d, "gender"), address = S(d, "address"), idCardCode = S(d, "idcard_code"), email = S(d, "e_mail"), unionid = S(d, "unionid"),
                storecode = S(d, "storecode"), idcard_type = I(d, "idcard_type"), eName = S(d, "eName"), jkrq = Now
            };
            if (S(d, "plateNo") != "") m.plates.Add(S(d, "plateNo"));
            _members.Add(m);
            return new { m.vipId, m.vipCode, vipCardTypeId = m.vipCardType, vipCardTypeName = TypeOf(1)[1], givingCent = 0, givingCoupon = 0, token = Guid.NewGuid().ToString("N") };
        }

        private object Dispatch(string op, JObject d)
        {
            Member m;
            switch (op)
            {
                // 会员卡
                case "VIP.GETVIPCARD": return Card(One(I(d, "condType"), S(d, "condValue")));
                case "VIP.GETVIPCARDLIST": return new { vipCardInfos = Find(I(d, "condType"), S(d, "condValue")).Select(Card).ToArray() };
                case "VIP.REGISTER3":
                case "VIP.ZCFREGISTER3": return Register(d);
                case "VIP.GETREGISTERTYPELIST":
                    return new
                    {
                        iDTypeInfos = new[] { "身份证", "驾驶证", "护照", "临时身份证", "户口簿", "士兵证", "台湾通行证", "社保卡", "银行卡" }.Select((n, i) => new { typeId = i, typeName = n }),
                        MessageTypeInfos = new[] { new { typeId = 1, typeName = "接收" }, new { typeId = 2, typeName = "不接收" } }
                    };
                case "VIP.BINGDCARD2":
                    m = S(d, "vipCode") != "" ? One(2, S(d, "vipCode")) : One(3, S(d, "mobile"));
                    if (!string.IsNullOrEmpty(m.unionid) && m.unionid != S(d, "unionId")) throw new CrmError("该会员已绑定其他微信");
                    m.unionid = S(d, "unionId");
                    if (S(d, "plateNo") != "" && !m.plates.Contains(S(d, "plateNo"))) m.plates.Add(S(d, "plateNo"));
                    return new { m.vipId, m.vipCode, vipCardTypeId = m.vipCardType, vipCardTypeName = TypeOf(m.vipCardType)[1] };
                case "VIP.CANCELBINGDCARD2":
                    m = S(d, "vipCode") != "" ? One(2, S(d, "vipCode")) : One(3, S(d, "mobile"));
                    if (m.unionid != S(d, "unionId")) throw new CrmError("会员未绑定该微信");
                    m.unionid = "";
                    return "解绑成功";
                case "VIP.UPDATEVIPINFO":
                    m = Vip(d);
                    m.vipName = Keep(d, "vipName", m.vipName); m.mobile = Keep(d, "mobile", m.mobile); m.birthday = Keep(d, "birthday", m.birthday);
                    m.address = Keep(d, "address", m.address); m.idCardCode = Keep(d, "idcard_code", m.idCardCode);
                    if (I(d, "gender") != -1) m.gender = I(d, "gender");
                    if (S(d, "cph") != "" && !m.plates.Contains(S(d, "cph"))) m.plates.Add(S(d, "cph"));
                    return new { flag = true };
                case "VIP.GEVIPQRCODE": m = Vip(d); return m.vipCode + DateTime.Now.ToString("HHmmss");
                case "VIP.GETVIPIDINFO":
                    m = Vip(d);
                    return new { m.idcard_type, idcard_name = "证件" + m.idcard_type, idcardCode = m.idCardCode, validDate = m.idValidDate, m.vipName, m.eName, beginDate = m.idBeginDate };
                case "VIP.UPDATEVIPIDINFO":
                    m = Vip(d);
                    m.idcard_type = I(d, "zjlxid"); m.idCardCode = S(d, "idcard_code"); m.idValidDate = S(d, "validDate"); m.vipName = S(d, "vipName"); m.eName = S(d, "eNAME"); m.idBeginDate = S(d, "beginDate");
                    return "true";
                case "VIP.UPDATEVIPEMAIL": Vip(d).email = S(d, "e_mail"); return "true";
                case "VIP.UPGRADEINFO":
                case "VIP.GETVIPUPGRADEINFO":
                    m = Vip(d);
                    return new
                    {
                        note = "",
                        vipTypeList = CardTypes.Select(c => new { vipType = c[0], vipTypeName = c[1], img = "", bj_now = (int)c[0] == m.vipCardType ? 1 : 0, bj_next = (int)c[0] == m.vipCardType + 1 ? 1 : 0, upgradeMoney = c[3], relegationMoney = 0 })
                    };
                // 会员分组：会员所在的卡类型
                case "VIP.GETVIPGROUPINFO": m = Vip(d); return new { note = "", vipGroups = new[] { new { GroupId = m.vipCardType, GroupName = (string)TypeOf(m.vipCardType)[1] } } };
                case "VIP.UPDATEVIPTYPE_LJ":
                    m = Vip(d);
                    if (!CardTypes.Any(c => (int)c[0] == m.vipCardType + 1)) throw new CrmError("已是最高等级");
                    m.vipCardType++;
                    return new { m.vipCode, vipCardTypeName = TypeOf(m.vipCardType)[1] };
                case "VIP.UPDATECARNO":
                    // type 1 绑定，其他值解除该车牌
                    m = One(5, S(d, "unionid"));
                    if (I(d, "type") == 1) { if (!m.plates.Contains(S(d, "carNo"))) m.plates.Add(S(d, "carNo")); }
                    else if (!m.plates.Remove(S(d, "carNo"))) throw new CrmError("车牌未绑定");
                    return "操作成功";
                case "VIP.GETVIPCARNO": return new { carNoInfos = One(5, S(d, "unionid")).plates.Select(p => new { carNo = p }) };
                // 消息 / 短信
                case "VIP.SENDSMS":
                    string mobile = S(d, "Mobile") != "" ? S(d, "Mobile") : S(d, "mobile");
                    if (mobile == "") throw new CrmError("手机号不能为空");
                    foreach (var mm in Find(3, mobile).DefaultIfEmpty(new Member()))
                        _messages.Add(new Rec { id = ++_seq, vipId = mm.vipId, date = Now, name = S(d, "SignName"), note = S(d, "Content") != "" ? S(d, "Content") : S(d, "message"), code = S(d, "TemplateCode") + S(d, "TemplateParam") });
                    return new { flag = true };
                case "VIP.GETMESSAGELIST":
                    return new { messages = _messages.Where(x => x.vipId == I(d, "vipId")).Select(x => new { JLBH = x.id, Title = x.name, subTitle = x.note, sendTime = x.date, x.status }) };
                case "VIP.GETMESSAGEINFO":
                case "VIP.UPDATEMESSAGESTATUS":
                    var msg = _messages.FirstOrDefault(x => x.id == I(d, "JLBH")) ?? throw new CrmError("消息不存在");
                    if (op == "VIP.UPDATEMESSAGESTATUS") { msg.status = 1; return "true"; }
                    return new { JLBH = msg.id, Title = msg.name, subTitle = msg.note, sendTime = msg.date, msg.status, Content = msg.note };
                // 积分
                case "VIP.GETCENTRECORD":
                    Vip(d);
                    return new
                    {
                        VipScoreItems = _cents.Where(c => c.vipId == I(d, "vipId") && (S(d, "time_Begin") == "" || string.CompareOrdinal(c.date, S(d, "time_Begin")) >= 0)
                                && (S(d, "time_End") == "" || string.CompareOrdinal(c.date.Substring(0, 10), S(d, "time_End")) <= 0))
                            .Select(c => new { procdate = c.date, proctype = c.kind, socre = c.cent, storeCode = c.store, storeName = c.store, posId = "", billId = c.id, brief = c.note, pointTypeId = 0, pointTypeName = "" })
                    };
                case "VIP.UPDATECENT":
                    m = Vip(d);
                    AddCent(m, D(d, "updateCent"), "积分调整" + I(d, "updateType"), S(d, "storecode"), S(d, "brief"));
                    return new { };
                case "VIP.CALCRSALEBILLCENT_WEB":
                    m = Vip(d, "VipId");
                    if (D(d, "Amount") <= 0) throw new CrmError("消费金额错误");
                    var sale = new Rec { id = ++_seq, vipId = m.vipId, date = Now, code = S(d, "BillserialNumber"), name = S(d, "MerchantName"), store = S(d, "StoreCode"), money = D(d, "Amount"), cent = Math.Floor(D(d, "Amount")) };
                    _sales.Add(sale);
                    AddCent(m, sale.cent, "消费积分", sale.store, S(d, "MerchantCode"), sale.id);
                    return new { ServerBillId = sale.id, GainCent = sale.cent, ValidCent = m.validPoint };
                case "VIP.PICTUREPOINT":
                    m = Vip(d);
                    var lines = (d["textInfo"] as JArray)?.Select(t => (string)t).ToList() ?? new List<string>();
                    double money = lines.SelectMany(l => Regex.Matches(l, @"\d+(\.\d+)?").Cast<Match>()).Select(x => double.Parse(x.Value)).DefaultIfEmpty(0).Max();
                    var ticket = new Rec { id = ++_seq, vipId = m.vipId, date = Now, name = lines.FirstOrDefault() ?? "", money = money, cent = Math.Floor(money), code = "T" + _seq, note = S(d, "imageUrl") };
                    _tickets.Add(ticket);
                    return new { ticket.vipId, uploadTime = ticket.date, gainCent = ticket.cent, saleMoney = money, status = 0, shopName = ticket.name, bj_zdjf = 0, ticketNo = ticket.code };
                case "VIP.GETPICTUREPOINTRECORD":
                    return new { ticketInfoList = _tickets.Where(t => t.vipId == I(d, "vipId")).Select(t => new { JLBH = t.id, t.vipId, gainCent = t.cent, saleMoney = t.money, ticketNo = t.code, t.status, uploadTime = t.date, shopName = t.name, bj_zdjf = t.status, transTime = t.date, imageUrl = t.note }) };
                case "VIP.CONFIRMPICTUREPOINT":
                    var tk = _tickets.FirstOrDefault(t => t.id == I(d, "jlbh") && t.vipId == I(d, "vipId")) ?? throw new CrmError("小票不存在");
                    if (tk.status != 0) throw new CrmError("小票已确认");
                    m = Vip(d); tk.status = 1;
                    _sales.Add(new Rec { id = tk.id, vipId = m.vipId, date = tk.date, code = tk.code, name = tk.name, money = tk.money, cent = tk.cent });
                    AddCent(m, tk.cent, "拍照积分", "", tk.code, tk.id);
                    return new { ServerBillId = tk.id, GainCent = tk.cent, ValidCent = m.validPoint };
                case "VIP.GETSALES":
                    return new { VipSaleItems = _sales.Where(s => s.vipId == I(d, "vipId")).Select(s => new { s.vipId, saleBillId = s.id, saleDate = s.date, storeCode = s.store, storeName = s.name, posId = s.code, billId = s.id, saleNum = 1, saleMoney = s.money, gainedCent = s.cent }) };
                case "VIP.GETSALEITEM":
                    return new { VipSaleItems = _sales.Where(s => s.vipId == I(d, "vipId")).Select(s => new { saleTime = s.date, storeName = s.name, posId = s.code, billId = s.id, deptName = s.store, articleName = s.name, saleNum = 1, saleMoney = s.money, gainedCent = s.cent, discount = 0 }) };
                // 电子券
                case "VIP.GETCOUPON2":
                    m = One(I(d, "condType"), S(d, "condValue"));
                    return new
                    {
                        m.vipId, m.vipCode,
                        vipCardCoupons = _coupons.Where(c => c.vipId == m.vipId && (S(d, "couponEndTime") == "" || string.CompareOrdinal(c.end, S(d, "couponEndTime")) <= 0))
                            .Select(c => new { c.vipId, couponType = c.id, couponTypeName = c.name, couponEndTime = c.end, balance = c.money, isexpired = Usable(c.end), coupondetail = c.note })
                    };
                case "VIP.UPDATECOUPON":
                case "VIP.UPDATECOUPONACCOUNT":
                    m = Vip(d);
                    var cp = _coupons.FirstOrDefault(c => c.vipId == m.vipId && c.id == I(d, "couponType") && c.end == S(d, "couponEndTime"));
                    if (cp == null) _coupons.Add(cp = new Rec { id = I(d, "couponType"), vipId = m.vipId, name = "优惠券" + I(d, "couponType"), end = S(d, "couponEndTime"), note = S(d, "brief") });
                    if (cp.money + D(d, "couponMoney") < 0) throw new CrmError("优惠券余额不足");
                    cp.money += D(d, "couponMoney"); cp.order = S(d, "orderno");
                    return op == "VIP.UPDATECOUPON" ? (object)new { } : cp.money.ToString();
                // 编码券
                case "VIP.SAVECODECOOUPON":
                    m = Vip(d, "vipid");
                    var made = new List<object>();
                    foreach (JObject it in (JArray)d["codecouponlist"] ?? new JArray())
                        for (int i = 0; i < Math.Max(1, I(it, "offerQuantity")); i++)
                        {
                            var c = new Rec { id = I(it, "codeCouponId"), vipId = m.vipId, status = 1, code = "CC" + (++_seq), name = "编码券" + I(it, "codeCouponId"), money = D(it, "balance"), begin = S(it, "useBeginDate"), end = S(it, "useEndDate"), store = S(d, "storecode"), order = S(d, "orderno") };
                            _codes.Add(c);
                            made.Add(new { c.code, codeCouponId = c.id, codeCouponName = c.name, balance = c.money, useBeginDate = c.begin, useEndDate = c.end });
                        }
                    return made;
                case "VIP.GETCOUPONCODE2":
                    return new
                    {
                        vipCouponCodes = _codes.Where(c => (I(d, "vipId") == 0 || c.vipId == I(d, "vipId")) && (S(d, "couponCode") == "" || c.code == S(d, "couponCode")))
                            .Select(c => new { couponCode = c.code, codeCouponTypeID = c.id, couponType = c.id, couponTypeName = c.name, amount = c.money, beginDate = c.begin, endDate = c.end, storeCode = c.store, c.status, isexpired = Usable(c.end), codecoupondetails = c.name, ffdh = 0 })
                    };
                case "VIP.INVALIDATECOUPONCODE":
                    foreach (JObject it in (JArray)d["codeCouponList"] ?? new JArray()) UseCode(S(it, "couponCode"), I(d, "vipId"), "");
                    return new { };
                case "VIP.GETCOUPONCODEQRCODE":
                    var qc = Code(S(d, "BmqCode"));
                    if (qc.id != I(d, "BmqId")) throw new CrmError("券类型不符");
                    return "BMQ" + qc.id + "-" + qc.code;
                case "VIP.TRANSCOUPONCODEPAYMENT":
                    Vip(d);
                    foreach (JObject it in (JArray)d["codeCouponList"] ?? new JArray()) UseCode(S(it, "couponCode"), I(d, "vipId"), S(d, "onlineOrderNumber"));
                    return (++_seq).ToString();
                // 储值 / 付费会员
                case "VIP.GETCASHCARD":
                    m = One(I(d, "condType"), S(d, "condValue"));
                    return new { CardId = m.vipId, CardCode = m.vipCode, CardTypeId = 1, CardTypeName = "储值账户", OpeningBalance = m.balance, status = 1, validDate = "2099-12-31" };
                case "VIP.SAVEMONEYTOACCOUNT":
                    m = Vip(d);
                    if (D(d, "cashMoney") <= 0) throw new CrmError("充值金额错误");
                    if (_cash.Any(c => c.code != null && c.code == S(d, "orderNo"))) throw new CrmError("订单已充值");
                    var cr = AddCash(m, D(d, "cashMoney"), "充值", S(d, "storeCode"), "");
                    cr.code = S(d, "orderNo");
                    return new { m.balance, serverBillid = cr.id };
                case "VIP.GETVIPSAVEMONEYRECORD":
                    Vip(d);
                    return new
                    {
                        CashProcItems = _cash.Where(c => c.vipId == I(d, "vipId") && (S(d, "year") == "" || c.date.StartsWith(S(d, "year"))))
                            .Select(c => new { procdate = c.date, proctype = c.kind, storeCode = c.store, storeName = c.store, posId = "", billId = c.id.ToString(), brief = c.note, debitMoney = c.money < 0 ? (-c.money).ToString() : "0", creditMoney = c.money > 0 ? c.money.ToString() : "0", balance = c.amount })
                    };
                case "VIP.PREPARETRANSVIPCARDRECHARGING":
                    m = Vip(d);
                    var tr = new Rec { id = ++_seq, vipId = m.vipId, money = D(d, "transMoney"), note = string.Join(",", ((JArray)d["stockCards"] ?? new JArray()).Select(x => (string)x)), store = S(d, "storeCode") };
                    _trans.Add(tr);
                    return new { transId = tr.id };
                case "VIP.CONFIRMTRANSVIPCARDRECHARGING":
                case "VIP.CANCELTRANSVIPCARDRECHARGING":
                    var transfer = _trans.FirstOrDefault(t => t.id == I(d, "transId") && t.status == 0) ?? throw new CrmError("转赠单不存在或已处理");
                    if (Math.Abs(transfer.money - D(d, "transMoney")) > 0.001) throw new CrmError("转赠金额不符");
                    transfer.status = op.StartsWith("VIP.CONFIRM") ? 1 : 2;
                    if (transfer.status == 1) AddCash(One(1, transfer.vipId.ToString()), transfer.money, "礼品卡转入", transfer.store, transfer.note);
                    return transfer.status == 1 ? "确认成功" : "取消成功";
                case "VIP.RENEWAL":
                case "VIP.PAYMEMBERSHIP":
                    m = Vip(d);
                    m.isPremium = 1; m.payDate = DateTime.Now.ToString("yyyy-MM-dd"); m.payValidDate = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd");
                    if (op == "VIP.RENEWAL") m.cardCost = D(d, "payMoney");
                    return op == "VIP.RENEWAL" ? (object)"续费成功" : new { };
                case "VIP.GETMEMBERPAYMENTINFO":
                    return new { MemberPayRuleInfoList = CardTypes.Where(c => I(d, "VipType") == 0 || (int)c[0] == I(d, "VipType")).Select(c => new { vipType = c[0] }) };
                case "VIP.GETPOINTEXCHANGERULE": return new { };
                // 礼品卡：发卡（预操作 + 确认）、查询、转赠、交易记录、退款码
                case "VIP.PREPAREBUILDGIFTCASHCARD":
                    if (_giftCards.Any(c => c.order == S(d, "orderBillId"))) throw new CrmError("该订单已发卡");
                    _giftSells[++_seq] = d;
                    return new { transId = _seq };
                case "VIP.CONFIRMBUILDGIFTCASHCARD":
                    if (!_giftSells.TryGetValue(I(d, "transId"), out var sell)) throw new CrmError("发卡交易不存在或已确认");
                    if (Math.Abs(D(sell, "billMoney") - D(d, "transMoney")) > 0.001) throw new CrmError("交易金额不符");
                    _giftSells.Remove(I(d, "transId"));
                    var built = new List<GiftCard>();
                    foreach (JObject it in (JArray)sell["cashCardSellItems"])
                        for (int i = 0; i < I(it, "CardCount"); i++)
                        {
                            var g = new GiftCard { CardId = ++_seq, CardCode = "GC" + _seq, CardTypeId = I(it, "CardTypeID"), CardTypeName = "礼品卡" + I(it, "CardTypeID"), Balance = D(it, "Amount"), validDate = DateTime.Now.AddYears(3).ToString("yyyy-MM-dd"), order = S(sell, "orderBillId") };
                            g.bills.Add(new Rec { id = I(d, "transId"), date = Now, money = g.Balance, note = S(sell, "Note") });
                            _giftCards.Add(g); built.Add(g);
                        }
                    return new { SellBillId = I(d, "transId").ToString(), CashCards = built.Select(GiftCardInfo) };
                case "VIP.GETCASHCARDLIST":
                    return new { cardList = ((JArray)d["vipIdList"]).Select(x => _giftCards.FirstOrDefault(c => c.CardId == I((JObject)x, "vipID"))).Where(c => c != null).Select(GiftCardInfo) };
                case "VIP.CASHCARDTRANSFER":
                    // Type 1 转出（转赠中），2 接收、3 拒绝/退回、4 取消：都结束该转赠单
                    var gt = Gift(I(d, "vipId"));
                    if (Math.Abs(gt.Balance - D(d, "balance")) > 0.001) throw new CrmError("卡余额不符");
                    if (I(d, "Type") == 1 ? gt.Status != 0 : gt.Status != -2 || gt.bill != I(d, "billId")) throw new CrmError("卡状态错误");
                    gt.Status = I(d, "Type") == 1 ? -2 : 0; gt.bill = I(d, "billId");
                    gt.bills.Add(new Rec { id = ++_seq, date = Now, money = I(d, "Type") == 1 ? -gt.Balance : I(d, "Type") == 2 ? gt.Balance : 0, note = S(d, "Note") });
                    return _seq.ToString();
                case "VIP.GETCASHCARDBILLLIST":
                    return ((JArray)d["vipIdList"]).SelectMany(x => _giftCards.Where(c => c.CardId == I((JObject)x, "vipID")))
                        .SelectMany(c => c.bills.Where(b => (S(d, "beginDate") == "" || string.CompareOrdinal(b.date, S(d, "beginDate")) >= 0) && (S(d, "endDate") == "" || string.CompareOrdinal(b.date.Substring(0, 10), S(d, "endDate")) <= 0))
                            .Select(b => new { cardId = c.CardId, cardCode = c.CardCode, billId = b.id, totalMoney = b.money, b.note, billTime = b.date }));
                case "VIP.GETCASHCARDREFUNDQRCODE":
                    var rc = Gift(I(d, "vipID"));
                    return new { QRCode = "TK" + rc.CardCode + DateTime.Now.ToString("HHmmss") };
                // 停车
                case "VIP.GETPARKTIMEINFO":
                    m = One(I(d, "condType"), S(d, "condValue"));
                    double free = (double)TypeOf(m.vipCardType)[2], saleMoney = _sales.Where(s => s.vipId == m.vipId).Sum(s => s.money);
                    return new
                    {
                        m.vipId, m.vipCode, m.vipCardType, vipCardTypeName = TypeOf(m.vipCardType)[1], m.vipName, parkPrice = ParkStandIn.HourPrice,
                        freeParkTimeInfo = new { freeType = 1, freeHours = free, surplusHours = Math.Max(0, free - m.freeUsed) },
                        shoppingParkTimeInfo = new { currSaleMoney = saleMoney, saleMoneyOfHour = SaleMoneyOfHour, limitDeduParkTime = LimitHours, canDeduParkTime = Math.Min(LimitHours, Math.Floor(saleMoney / SaleMoneyOfHour)) },
                        pointParkTimeInfo = new { m.validPoint, pointOfHour = PointOfHour, limitDeduParkTime = LimitHours, canDeduParkTime = Math.Min(LimitHours, Math.Floor(m.validPoint / PointOfHour)) },
                        codeCouponList = _codes.Where(c => c.vipId == m.vipId && c.status == 1).Select(c => new { codeCouponId = c.id, codeCouponName = c.name, c.code, balance = c.money, endDate = c.end })
                    };
                case "VIP.PARKTIMEPROC":
                    m = Vip(d);
                    if (_parks.Any(p => p.order == S(d, "orderNo"))) throw new CrmError("停车单已处理");
                    if (D(d, "freeParkTime") > (double)TypeOf(m.vipCardType)[2] - m.freeUsed) throw new CrmError("免费时长不足");
                    var pk = AddCent(m, -D(d, "pointParkTime") * PointOfHour, "停车积分抵扣", S(d, "storeCode"), S(d, "orderNo"));
                    m.freeUsed += D(d, "freeParkTime");
                    _parks.Add(new Rec { id = pk.id, vipId = m.vipId, order = S(d, "orderNo"), cent = pk.cent, money = D(d, "freeParkTime") });
                    return new { crmBillId = pk.id, noteMsg = "扣减成功" };
                case "PARK.GETCODECOUPON":
                    var gc = Code(S(d, "code"));
                    if (gc.status != 1) throw new CrmError("券码不可用:" + gc.code);
                    return new { codeCouponId = gc.id, codeCouponName = gc.name, gc.code, balance = gc.money, parkPrice = gc.money };
                case "PARK.CODECOUPON_WRITEOFF":
                    foreach (JObject it in (JArray)d["codeCouponList"] ?? new JArray()) UseCode(S(it, "code"), 0, S(d, "orderNo"));
                    var wo = new Rec { id = ++_seq, order = S(d, "orderNo"), kind = "券" };
                    _parks.Add(wo);
                    return new { crmBillId = wo.id, noteMsg = "核销成功" };
                case "PARK.CANCELPAYPROC":
                    var ps = _parks.Where(p => p.order == S(d, "orderNo") && p.status == 0).ToList();
                    if (ps.Count == 0) throw new CrmError("停车单不存在");
                    foreach (var p in ps)
                    {
                        p.status = 1;
                        if (p.kind == "券") { foreach (var c in _codes.Where(c => c.order == p.order)) c.status = 1; continue; }
                        m = One(1, p.vipId.ToString());
                        if (p.cent != 0) AddCent(m, -p.cent, "停车取消退积分", "", p.order);
                        m.freeUsed -= p.money;
                    }
                    return new { noteMsg = "取消成功" };
            }
            throw new CrmError("不支持的方法:" + op);
        }
    }
}
