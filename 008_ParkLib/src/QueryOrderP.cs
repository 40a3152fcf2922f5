/*
 * Holds a serviceId, a resultCode and attributes carrying one orderNo, each with an empty or zero
 * default.
 */
namespace ParkLib
{
    public class JHTYQueryOrder
    {
        public string serviceId = string.Empty;
        public int resultCode = 0;
        public Attributes attributes = new Attributes();
    }

    public class Attributes
    {
        public string orderNo = string.Empty;
    }
}
