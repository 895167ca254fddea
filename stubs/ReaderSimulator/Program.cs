// Console start of the reader device stand-in: mono ReaderSimulator.exe <device-path> [model]
using System;

namespace Stubs
{
    static class Program
    {
        static void Main(string[] args)
        {
            ReaderSimulator reader = new ReaderSimulator(args[0], args.Length > 1 ? args[1] : "LPR") { Log = Console.Out };
            reader.Start();
            Console.WriteLine("Simulated " + reader.Model + " reader on " + args[0]);
            reader.Wait();
        }
    }
}
