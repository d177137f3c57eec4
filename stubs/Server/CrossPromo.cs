// Stand-in for the cross-promotion showcase service: serves the product catalogue of
// CrossPromoCatalogue.json (beside this file) by placement, tag and store channel, and a blank
// picture for every product image.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StubServer
{
    /// <summary>
    /// Loads the catalogue once, when the routes are mapped, then answers each showcase request by
    /// filtering products on placement and, when given, on tag. It takes each product's store link
    /// for the requested channel and points every image at the blank-PNG route on the host the game
    /// asked for. The lang parameter is only logged.
    /// </summary>
    public class CrossPromo : IModule
    {
        // A 1x1 transparent PNG.
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

        public void Map(WebApplication app)
        {
            var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("CrossPromo");
            var catalogue = Load();
            log.LogInformation("cross-promo catalogue: {Count} products", catalogue.Count);

            // GET /v1/showcase?placement=moregames|interstitial|banner[&tag=T][&channel=C][&lang=L]
            app.MapGet("/v1/showcase", (HttpRequest req) =>
            {
                string placement = req.Query["placement"].FirstOrDefault() ?? "moregames";
                string tag = req.Query["tag"].FirstOrDefault();
                string channel = req.Query["channel"].FirstOrDefault() ?? "steam";
                string images = $"{Origin(req)}/v1/showcase/images/";
                var result = new JsonArray();
                foreach (var p in catalogue)
                {
                    if (!Has(p["placements"], placement) || (tag != null && !Has(p["tags"], tag))) continue;
                    string id = (string)p["id"];
                    result.Add(new JsonObject
                    {
                        ["id"] = id,
                        ["name"] = (string)p["name"],
                        ["description"] = (string)p["description"],
                        ["storeUrl"] = (string)p["store"]?[channel],
                        ["tags"] = p["tags"]?.DeepClone(),
                        ["tile"] = new JsonObject
                        {
                            ["width"] = (int?)p["tile"]?["width"] ?? 1,
                            ["height"] = (int?)p["tile"]?["height"] ?? 1,
                            ["image"] = images + id + "-tile.png",
                        },
                        ["bannerImage"] = images + id + "-banner.png",
                        ["awards"] = (int?)p["awards"] ?? 0,
                    });
                }
                log.LogInformation("cross-promo: {Placement} tag={Tag} channel={Channel} lang={Lang}: {Count} products",
                    placement, tag ?? "-", channel, req.Query["lang"].FirstOrDefault() ?? "-", result.Count);
                return Results.Text(result.ToJsonString(), "application/json");
            });

            app.MapGet("/v1/showcase/images/{name}", (string name) => Results.Bytes(BlankPng, "image/png"));
        }

        /// <summary>Where the game sent the request: the host it asked for, which the HTTP stand-ins'
        /// redirect keeps in X-Original-Host, else this server.</summary>
        static string Origin(HttpRequest req)
        {
            string original = req.Headers["X-Original-Host"].FirstOrDefault();
            return string.IsNullOrEmpty(original) ? $"{req.Scheme}://{req.Host.Value}" : $"https://{original}";
        }

        static bool Has(JsonNode list, string value) =>
            list is JsonArray a && a.Any(n => string.Equals((string)n, value, StringComparison.OrdinalIgnoreCase));

        /// <summary>The catalogue file: STUBS_CROSSPROMO_CATALOGUE, else beside the program or up from it in stubs/Server.</summary>
        static List<JsonNode> Load()
        {
            const string file = "CrossPromoCatalogue.json";
            string path = Environment.GetEnvironmentVariable("STUBS_CROSSPROMO_CATALOGUE");
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); string.IsNullOrEmpty(path) && dir != null; dir = dir.Parent)
            {
                foreach (var candidate in new[] { Path.Combine(dir.FullName, file), Path.Combine(dir.FullName, "stubs", "Server", file) })
                    if (File.Exists(candidate)) { path = candidate; break; }
            }
            if (path == null || !File.Exists(path)) return new List<JsonNode>();
            var root = JsonNode.Parse(File.ReadAllText(path), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
            return ((JsonArray)root["products"]).Select(n => n).ToList();
        }
    }
}
