namespace BravaLia.Crm.AppServer.Web
{
    // Fail codes the WXHandler pieces pass to SpellFailJson (failType: 1 = sys, any other = api).
    // Each stands for the api failure of a bad or missing request parameter, the same 2 that the
    // other handlers pass as a number.
    public class CuxAppReturnCode
    {
        public enum EnumErrorCode
        {
            ERROR_OBJECT_NOT_FOUND = 2
        }
    }

    public class CrmIAppConstDef
    {
        public static class API_STATUS
        {
            public const int API_STATUS_FAIL = 2;
        }
    }

    public enum ErrorCode
    {
        RequestParamError = 2
    }

    public class CprmRedPubNameCollection
    {
        public const int TypeData = 2;
    }
}
