/*
 * Adds nothing; calls reach Log_Interface's static methods and its "Interface" log.
 */
namespace BravaLia.Crm.AppServer
{
    public class Log_TelvoTix : Log_Interface
    {
        
    }
}
