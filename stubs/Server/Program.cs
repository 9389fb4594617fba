// Stand-in of the game's web site and room server: one small ASP.NET Core program on loopback.
// `dotnet run --project stubs/Server [port]`; tests and the example start it in-process with ServerHost.Start.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Zalritor.Server
{
    public static class ServerHost
    {
        /// <summary>Starts the server on 127.0.0.1 (port 0 picks a free one) and returns its base URL, e.g. http://127.0.0.1:5123</summary>
        public static (WebApplication app, string url) Start(int port = 0, string dataDir = null)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            app.UseWebSockets();
            RoomServer.Map(app);
            Site.Map(app, dataDir);
            app.StartAsync().GetAwaiter().GetResult();
            var url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return (app, url.TrimEnd('/'));
        }

        public static void Main(string[] args)
        {
            var (app, url) = Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine(url);
            app.WaitForShutdown();
        }
    }
}
