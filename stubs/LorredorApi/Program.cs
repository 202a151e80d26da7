// Stand-in for the LORREDOR web API: the command line (`--port 5080 --data <folder> [--exit-on-stdin-close] [--verbose]`).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace LorredorApi
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            string data = null;
            bool exitOnStdinClose = false, verbose = false;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port" when i + 1 < args.Length: port = int.Parse(args[++i]); break;
                    case "--data" when i + 1 < args.Length: data = args[++i]; break;
                    case "--exit-on-stdin-close": exitOnStdinClose = true; break;
                    case "--verbose": verbose = true; break;
                    default:
                        Console.Error.WriteLine("usage: LorredorApi [--port N (0 = any free port)] [--data <folder>] [--exit-on-stdin-close] [--verbose]");
                        return 2;
                }
            }
            data ??= Directory.Exists("sample-data") ? "sample-data" : Server.SampleData;

            var server = Server.Start(port, data, verbose);
            Console.Out.WriteLine("listening on " + server.Url);
            Console.Out.Flush();

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
            if (exitOnStdinClose)
                new Thread(() =>
                {
                    try { while (Console.In.Read() >= 0) { } }
                    catch (IOException) { }
                    stop.Set();
                }) { IsBackground = true }.Start();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
