/*
 * A generic response envelope holding return and sub-return codes with their messages, a
 * timestamp, a signature, and a payload of type R.
 */
using System;

namespace BravaLia.ZT.TelvoTix
{
    /// <summary>
    /// 安付平台-中台接口返回结果
    /// </summary>
    /// <typeparam name="R"></typeparam>
    [Serializable]
    public class TelvotixZtApiResult<R>
    {
        public string RetCode;
        public string RetMsg;
        public string SubRetCode;
        public string SubRetMsg;
        public string TimeSamp;
        public string Signature;
        public R Data;
    }
}
