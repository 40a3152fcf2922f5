/*
 * Reply shapes for a parking service whose replies pair a head (integer status plus message) with
 * a body. CFOUT carries one vehicle's charge record, QueryCouponResultInfo a list of coupon
 * records, and PAYOUT a body of no fixed type. CFOUT and QueryCouponResultInfo each nest their own
 * Head, while PAYOUT uses the namespace-level Head declared at the end of the file.
 */
using System.Collections.Generic;

namespace ParkLib.DR
{
    public class CFOUT
    {
        public Head head { get; set; }

        public Body body { get; set; }

        public class Head
        {
            public int status { get; set; }

            public string message { get; set; }

        }

        public class Body
        {
            public string carNo { get; set; }

            public string cardNo { get; set; }

            public string cardId { get;set; }


            public string entryTime { get; set; }

            public string chargeTime { get; set; }

            /// <summary>
            /// paymentType and chargeDuration are ints and the money fields are doubles, but
            /// entryTime and chargeTime stay strings, so callers parse the times themselves.
            /// </summary>
            public int paymentType { get; set; }

            public int chargeDuration { get; set; }

            public double amount { get; set; }

            public double discountAmount { get; set; }

        }
    }

    public class QueryCouponResultInfo
    {
        public Head head { get; set; }

        public List<QueryCouponInfo> body { get; set; }
        public class Head
        {
            public int status { get; set; }

            public string message { get; set; }

        }
        public class QueryCouponInfo
        {
            public string id { get; set; }
            public string objectId { get; set; }
            public string carNo { get; set; }
            public string cardNo { get; set; }
            public string cardId { get; set; }
            public string entryTime { get; set; }
            public string couponId { get; set; }
            public string couponName { get; set; }
            public string commercialId { get; set; }
            public string commercialName { get; set; }
            /// <summary>
            /// couponType is an int while couponAmount is a string, so the amount needs its own
            /// parsing before any arithmetic.
            /// </summary>
            public int couponType { get; set; }
            public string couponAmount { get; set; }
            public string workerName { get; set; }
            public string remark { get; set; }
        }
    }


    public class PAYOUT
    {
        public Head head { get; set; }

        /// <summary>
        /// body is typed as object, so any reply body fits here and callers must check its runtime
        /// type before using it.
        /// </summary>
        public object body { get; set; }

    }

    public class Head
    {
        public int status { get; set; }

        public string message { get; set; }

    }
}
