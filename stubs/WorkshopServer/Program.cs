// Stand-in for the workshop web server (see Server.cs): its command line.
using System;
using Microsoft.Extensions.Hosting;

namespace WorkshopServer
{
    /// <summary>`dotnet run --project stubs/WorkshopServer -- --port N --data DIR`: serves on 127.0.0.1:N until stopped (Ctrl+C).</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int? port = null;
            string dataPath = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port" && int.TryParse(args[i + 1], out var parsed))
                {
                    port = parsed;
                }
                else if (args[i] == "--data")
                {
                    dataPath = args[i + 1];
                }
                else
                {
                    port = null;
                    break;
                }
            }

            if (port == null || dataPath == null || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: WorkshopServer --port N --data DIR");
                return 2;
            }

            var app = Server.Start(port.Value, dataPath);
            Console.WriteLine("[workshop] serving http://127.0.0.1:" + port + " from " + System.IO.Path.GetFullPath(dataPath));
            app.WaitForShutdown();
            return 0;
        }
    }
}
