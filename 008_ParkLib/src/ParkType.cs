namespace ParkLib
{
    /// <summary>
    /// UnDefine is first, so a default ParkType value means no operator has been chosen.
    /// </summary>
    public enum ParkType
    {
        UnDefine,/// 未定义
        ETCP,/// ETCP接口的停车场
        TingJiand,/// 停简单接口的停车场
        YiDianTing,/// 壹店停接口的停车场
        YUNTUO,/// 云拓接口的停车场
        ANJUBAO,/// 安居宝接口的停车场
        OCT,//OCT停车场
        DAOER,//道尔停车场
        BSG,//不上岗停车场
        DLY,//德隆易停车场
        JHTY,/// 江汉通用地磁停车场
        AD,/// 奥迪停车场
        FSZNY,///众能源
        ACS,///爱车士停车场
        /// <summary>
        /// Stored or sent values of this enum depend on member order; add new operators only at the
        /// end.
        /// </summary>
        KETUO,///科拓
    }
}
