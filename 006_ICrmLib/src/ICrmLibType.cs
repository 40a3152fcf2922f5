namespace ICrmLib
{
    /// <summary>
    /// 接口类型：决定 apiBaseRequest 如何读取响应
    /// </summary>
    public enum ICrmLibType
    {
        /// <summary>
        /// Crm接口：响应本身就是 TelvotixApiResult（RetCode/RetMsg/Data）
        /// </summary>
        Crm = 0,

        /// <summary>
        /// 平台接口：外层信封的 Data 是内层 TelvotixApiResult 的JSON文本
        /// </summary>
        PlateForm = 1
    }
}
