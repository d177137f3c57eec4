// Stand-in for the remote config service: configs by name, held in memory. The publisher's PUT on
// /api/config/{product}/{name} sets one (its body, as given) and GET serves it; a name never set answers 404.
using System.Collections.Concurrent;

namespace StubServer
{
    public class RemoteConfig : IModule
    {
        readonly ConcurrentDictionary<string, string> _configs = new ConcurrentDictionary<string, string>();

        public void Map(WebApplication app)
        {
            var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("RemoteConfig");
            app.MapPut("/api/config/{product}/{name}", async (HttpRequest req, string product, string name) =>
            {
                _configs[product + "/" + name] = await new StreamReader(req.Body).ReadToEndAsync();
                log.LogInformation("config {Product}/{Name} published", product, name);
                return Results.Ok();
            });
            app.MapGet("/api/config/{product}/{name}", (string product, string name) =>
                _configs.TryGetValue(product + "/" + name, out var text) ? Results.Text(text, "application/json") : Results.NotFound());
        }
    }
}
