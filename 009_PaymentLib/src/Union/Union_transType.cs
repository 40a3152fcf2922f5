/*
 * Holds transaction-type codes as strings: 01 for pay, 31 for pay cancellation, 04 for refund.
 */
namespace PaymentLib.Union
{
    public class Union_transType
    {
        public const string Pay = "01";
        public const string PayCancel = "31";//消费撤销
        public const string Refund = "04";//交易类型 04-退货

    }
}
