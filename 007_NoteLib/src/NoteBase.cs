/*
 * Holds the configuration for one SMS provider: noteType picks the sender class in NoteFactory,
 * and that sender keeps this object and reads the members it needs. For example, ALY uses
 * RegionId, appKey, appSecret, Version, SignName and TemplateCode, while TDDX uses ServiceCode
 * through TermNo.
 */
using System;

namespace NoteLib
{
    public class NoteBase
    {
        public string appKey { get; set; }

        public string appSecret { get; set; }

        public NoteType noteType { get; set; }

        public string epid { get; set; }

        public string User_Name { get; set; }

        public string password { get; set; }

        public string SignName { get; set; }

        public string TemplateCode { get; set; }

        /// <summary>
        ///指定用户的AccessKeyId
        /// </summary>
        public string AccessKeyId { get; set; }

        public string RegionId { get; set; }

        public string SecureTransport { get; set; }

        /// <summary>
        /// 签名方式
        /// </summary>
        public string SignatureMethod { get; set; }

        public string SignatureVersion { get; set; }


        public string SourceIp { get; set; }

        public string Format { get; set; }

        public string Version { get; set; }

        public string ecName { get; set; }

        public string ServiceCode { get; set; }

        public string ChannelId { get; set; }

        public string ExternalReference { get; set; }

        /// <summary>
        /// OriginalChannelId and OriginalReference are objects; TDDX writes their ToString text
        /// into its JSON, and null gives an empty string.
        /// </summary>
        public object OriginalChannelId { get; set; }

        public object OriginalReference { get; set; }

        public string RequestTime { get; set; }

        public string RequestBranchCode { get; set; }

        public string TermType { get; set; }

        public string TermNo { get; set; }

    }
}
