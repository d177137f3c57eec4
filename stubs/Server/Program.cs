// Stand-in for the game's outside servers: one program on 127.0.0.1 holding its state in memory.
// Each part (the backend, the relay, the sinks) is a module that maps its own routes.
// Usage: dotnet run --project stubs/Server [-- --port 5080]   (or the setting STUBS_SERVER_PORT)
using System.Reflection;

namespace StubServer
{
    /// <summary>A part of the stand-in server; every class implementing it is mapped at start.</summary>
    public interface IModule
    {
        void Map(WebApplication app);
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var app = Build(args);
            Console.WriteLine($"stub server listening on {string.Join(", ", app.Urls)}");
            app.Run();
        }

        /// <summary>Builds the server on 127.0.0.1 at the port from --port, STUBS_SERVER_PORT or 5080.</summary>
        public static WebApplication Build(string[] args)
        {
            int port = 5080;
            var env = Environment.GetEnvironmentVariable("STUBS_SERVER_PORT");
            if (!string.IsNullOrEmpty(env)) port = int.Parse(env);
            for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--port") port = int.Parse(args[i + 1]);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = new string[0] });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            app.UseWebSockets();
            foreach (var t in typeof(Program).Assembly.GetTypes().Where(t => typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract))
                ((IModule)Activator.CreateInstance(t)).Map(app);
            return app;
        }
    }
}
