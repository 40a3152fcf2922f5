namespace CrmAppServerWeb
{
    // Fail codes the WeChatInterface pieces pass to SpellFailJson (failType: 1 = sys, any other = api).
    // Each stands for the api failure of a bad or missing request parameter, the same 2 that the
    // other handlers pass as a number.
    public enum EnumCrmBackInfoType
    {
        Required = 2
    }

    public enum APP_ReturnInter_ResultType
    {
        请求参数Json格式不合规范 = 2
    }
}
