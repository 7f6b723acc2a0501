// STAND-IN launcher: starts the stand-in servers of this folder on 127.0.0.1 for tries by hand.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Stubs
{
    static class Program
    {
        /// <summary>Stubs.exe [erx|gateway|drug|wrapper|all] [port]; each has a default port.</summary>
        static void Main(string[] args)
        {
            var make = new Dictionary<string, Func<StubServer>>
            {
                ["erx"] = () => new ErxStub(),
                ["gateway"] = () => new GatewayStub(),
                ["drug"] = () => new DrugStub(),
                ["wrapper"] = () => new WrapperStub()
            };
            var port = new Dictionary<string, int> { ["erx"] = 40281, ["gateway"] = 40282, ["drug"] = 40283, ["wrapper"] = 40288 };
            string which = args.Length > 0 ? args[0] : "all";
            foreach (string name in make.Keys)
            {
                if (which != "all" && which != name)
                    continue;
                StubServer server = make[name]().Start(args.Length > 1 ? int.Parse(args[1]) : port[name]);
                Console.WriteLine("stand-in " + name + " listening on " + server.Url);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
