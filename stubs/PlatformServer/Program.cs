// Stand-in for the game platform's servers: one program on 127.0.0.1 that answers the infodesk GETs, the open-API HTTP
// calls (/service/...) and the session socket (/session), from an editable data file and in-memory state.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace PlatformServer
{
    /// <summary>The running stand-in: its address, its data and state; Dispose stops it.</summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly WebApplication app;
        private bool disposed;

        public string Url { get; }
        public PlatformData Data { get; }
        public PlayerState Players { get; private set; }

        private StandInServer(WebApplication app, PlatformData data)
        {
            this.app = app;
            Data = data;
            Url = app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
                .Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        /// <summary>Starts the server on 127.0.0.1 at the port (0: a free one), with the app data of the file.</summary>
        public static StandInServer Start(int port, string dataFile, bool logRequests = false)
        {
            var data = PlatformData.Load(dataFile);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(options => options.Listen(System.Net.IPAddress.Loopback, port));
            var app = builder.Build();
            app.UseWebSockets();
            if (logRequests)
            {
                app.Use(async (context, next) =>
                {
                    await next();
                    Console.WriteLine($"[platform] {context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
                });
            }

            var api = new Api(data, logRequests);
            InfodeskArea.Map(app, data);
            DownloadArea.Map(app, dataFile);
            UtilArea.Register(api, data);
            var players = PlayerState.Register(api, app, data);
            KGStartArea.Map(app, api, data);
            KGServiceRoutes.Register(app, api, players);
            KGAuthArea.Map(app, api, data);
            KGProfileArea.Map(app, api, data);
            KGSocialState.Register(api, app, data);
            api.Map(app);
            app.StartAsync().GetAwaiter().GetResult();
            return new StandInServer(app, data) { Players = players };
        }

        /// <summary>Waits until the process is asked to stop (Ctrl-C, SIGTERM).</summary>
        public void WaitForShutdown() => app.Lifetime.ApplicationStopping.WaitHandle.WaitOne();

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }
    }

    public static class Program
    {
        // PlatformServer <port> [data file]
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: PlatformServer <port> [data.json]");
                return 2;
            }
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
            using var server = StandInServer.Start(port, dataFile, logRequests: true);
            Console.WriteLine($"[platform] listening on {server.Url}, data {Path.GetFullPath(dataFile)}");
            server.WaitForShutdown();
            return 0;
        }
    }
}
