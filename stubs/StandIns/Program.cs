// Host of the stand-ins: StandIns.exe ClassName prefix [ClassName prefix]...
// starts each named StandIns.<ClassName> on its prefix and runs until it is stopped.
using System;
using System.Threading;

namespace StandIns
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                var type = Type.GetType("StandIns." + args[i], true);
                ((StandInServer)Activator.CreateInstance(type)).Start(args[i + 1]);
                Console.WriteLine(args[i] + " on " + args[i + 1]);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
