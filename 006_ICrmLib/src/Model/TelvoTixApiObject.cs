using System;

namespace ICrmLib.Model
{
    /// <summary>
    /// 新百福平台接口统一http post 入参请求
    /// </summary>
    /// <typeparam name="P"></typeparam>
    [Serializable]
    public class TelvotixApiParam<P>
    {
        /// <summary>
        /// 请求数据报文格式【必填】
        /// json/gzip
        /// </summary>
        public string format;

        /// <summary>
        /// 请求时间戳 【必填】
        /// </summary>
        public string timestamp;

        /// <summary>
        /// 请求参数对象【必填】
        /// </summary>
        public P data;
    }

    /// <summary>
    /// 新百福平台接口统一响应返回（自身系统接口返回）
    /// </summary>
    [Serializable]
    public class TelvotixZtApiResult<R>
    {
        /// <summary>
        /// 响应状态码
        /// 0	成功
        /// 1	签名错误
        /// 2	格式非法
        /// 3	请求参数非法
        /// </summary>
        public string RetCode;

        /// <summary>
        /// 响应状态描述
        /// </summary>
        public string RetMsg;

        /// <summary>
        /// 响应子状态码
        /// 0	成功
        /// </summary>
        public string SubRetCode;

        /// <summary>
        /// 响应子状态描述
        /// </summary>
        public string SubRetMsg;

        /// <summary>
        /// 响应时间戳, 格式为“yyyymmddhhnnss”
        /// </summary>
        public string TimeSamp;

        /// <summary>
        /// 签名
        /// 签名方式1： ASIIC排序签名
        ///      A） 签名=md5(appsecret+timestamp+data+signver+appsecret)
        /// B） signver=1
        /// C） 签名前data与timestamp 之间，有signver的值’1’
        /// </summary>
        public string Signature;

        /// <summary>
        /// Read with R = string in the platform path, so the inner result arrives as JSON text.
        /// Json.NET matches keys case-insensitively, so "Data" or "data" both fill it.
        /// </summary>
        public R Data;
    }


    /// <summary>
    /// 新百福平台接口统一响应返回（第三方接口返回）
    /// </summary>
    [Serializable]
    public class TelvotixApiResult<R>
    {
        /// <summary>
        /// 响应状态码
        /// 0	成功
        /// 1	签名错误
        /// 2	格式非法
        /// 3	请求参数非法
        /// </summary>
        public string RetCode;

        /// <summary>
        /// 响应状态描述
        /// </summary>
        public string RetMsg;

        /// <summary>
        /// 响应子状态码
        /// 0	成功
        /// </summary>
        public string SubRetCode;

        /// <summary>
        /// 响应子状态描述
        /// </summary>
        public string SubRetMsg;

        /// <summary>
        /// 响应时间戳, 格式为“yyyymmddhhnnss”
        /// </summary>
        public string timestamp;

        /// <summary>
        /// 签名
        /// 签名方式1： ASIIC排序签名
        ///      A） 签名=md5(appsecret+timestamp+data+signver+appsecret)
        /// B） signver=1
        /// C） 签名前data与timestamp 之间，有signver的值’1’
        /// </summary>
        public string signature;

        /// <summary>
        /// The lower-case names still read replies with "Data", "TimeSamp"-style casing, because
        /// matching ignores case. When serialized, names are written exactly as declared.
        /// </summary>
        public R data;
    }




}
