/*
 * An empty class whose only member is a constructor that does nothing.
 */
namespace BravaLia.DM.TelvoTix
{
    public class DAMAIProc
    {
        public DAMAIProc()
        {
        }
    }
}
