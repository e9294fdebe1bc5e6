// Stands in for the game's backend: builds the web app (REST endpoints and the /ws WebSocket) over
// fresh in-memory state. `dotnet run --project stubs/Server` listens on http://localhost:5080.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerApp.Build("http://localhost:5080", args).Run();
        }
    }

    /// <summary>
    /// Builds the server; each Build has its own state. Tests call Build("http://127.0.0.1:0"),
    /// StartAsync, read the bound address from Urls and StopAsync at the end.
    /// </summary>
    public static class ServerApp
    {
        /// <summary>
        /// Listens on url, unless args (the command line) give --urls. A given state is served again
        /// (a restart that kept its data); the state is the app's GameState service.
        /// </summary>
        public static WebApplication Build(string url, string[] args = null, GameState state = null)
        {
            var builder = WebApplication.CreateBuilder(args ?? new string[0]);
            builder.WebHost.UseUrls(args != null && builder.Configuration["urls"] != null ? builder.Configuration["urls"] : url);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            state ??= new GameState(Catalog.Load(Path.Combine(AppContext.BaseDirectory, "Resources")));
            // Tests reach the state through app.Services, where only time or another player could change it.
            builder.Services.AddSingleton(state);
            var app = builder.Build();

            var hub = new SocketHub(state);
            app.Lifetime.ApplicationStopping.Register(hub.AbortAll);
            app.UseWebSockets();
            app.Map("/ws", hub.Handle);
            Endpoints.Map(app, state, hub);
            return app;
        }
    }
}
