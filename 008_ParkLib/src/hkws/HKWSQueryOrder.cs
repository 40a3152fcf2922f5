/*
 * Two plain data holders, where the outer result object nests one carrying an order number.
 */
namespace ParkLib.hkws
{
    public class HKWSQueryOrder
        {
            public string serviceId = string.Empty;
            public int resultCode = 0;
            /// <summary>
            /// Created with the object, so a fresh instance's attributes is never null.
            /// </summary>
            public HKWSAttributes attributes = new HKWSAttributes();
        }

        public class HKWSAttributes
        {
            public string orderNo = string.Empty;/*停车缴费订单号**/
        }
    }
