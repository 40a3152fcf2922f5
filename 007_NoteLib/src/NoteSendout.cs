namespace NoteLib
{
    /// <summary>
    /// Result of a send; each gateway fills only its own subset, so the other fields stay null.
    /// </summary>
    public class NoteSendout
    {
        public string BizId;

        /// <summary>
        /// ALY, QHXN and ROHEYUNXIN map success to "00"; MWPT and TencentCloud store the gateway's
        /// raw code.
        /// </summary>
        public string Code;

        public string Message;

        public string RequestId;

        public string taskid;
        public string msgGroup;
        public bool success;

        /// <summary>
        /// Reply status of the MAS gateways (YMAS, YUNMAS); "success" is success.
        /// </summary>
        public string rspcod;

        /// <summary>
        /// Reply status and text of ROHEYUNXIN; resultcode "0" is success.
        /// </summary>
        public string resultcode;
        public string resultmsg;

        public string ChannelId { get; set; }

        public string RequestBranchCode { get; set; }

        public Data data { get; set; }

        public string TermType { get; set; }

        public string ReturnCode { get; set; }

        public string ExternalReference { get; set; }

        public string TermNo { get; set; }

        public string ServiceCode { get; set; }

        public string ReturnMessage { get; set; }

        public string RequestTime { get; set; }



        /// <summary>
        /// Nested return block used only by the SOAP gateway.
        /// </summary>
        public class Data
        {
            public string ReturnCode { get; set; }

            public string ReturnStatus { get; set; }
        }

    }
}
