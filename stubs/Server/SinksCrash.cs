// Stand-in for the crash report service (Bugsnag's notify endpoint, POST /): logs each reported
// exception and keeps the reports in memory, listed at GET /sinks/crashes (DELETE clears).
using System.Text.Json.Nodes;

namespace StubServer
{
    public class SinksCrash : IModule
    {
        readonly List<JsonNode> _reports = new List<JsonNode>();

        public void Map(WebApplication app)
        {
            var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("CrashSink");

            app.MapPost("/", async (HttpRequest req) =>
            {
                string body = await new StreamReader(req.Body).ReadToEndAsync();
                JsonNode root;
                try { root = JsonNode.Parse(body); }
                catch (System.Text.Json.JsonException) { root = null; }
                // No API key is checked here, and any body with an events array is stored and
                // answered with OK; Bugsnag rejects a report that lacks a valid API key.
                if (root?["events"] is not JsonArray events)
                    return Results.BadRequest("expected a report with events");

                foreach (var ev in events)
                {
                    var exceptions = ev?["exceptions"] as JsonArray ?? new JsonArray();
                    foreach (var ex in exceptions)
                    {
                        var top = (ex?["stacktrace"] as JsonArray)?.FirstOrDefault();
                        log.LogWarning("crash report: {Class}: {Message} at {Method} ({File}:{Line}) user={User} app={Version} stage={Stage}",
                            (string)ex?["errorClass"], (string)ex?["message"], (string)top?["method"] ?? "-", (string)top?["file"] ?? "-",
                            top?["lineNumber"]?.ToJsonString() ?? "-", (string)ev?["user"]?["id"] ?? "-",
                            (string)ev?["app"]?["version"] ?? "-", (string)ev?["app"]?["releaseStage"] ?? "-");
                    }
                }
                lock (_reports) _reports.Add(root);
                return Results.Text("OK");
            });
            app.MapGet("/sinks/crashes", () => { lock (_reports) return Results.Text(new JsonArray(_reports.Select(r => r.DeepClone()).ToArray()).ToJsonString(), "application/json"); });
            app.MapDelete("/sinks/crashes", () => { lock (_reports) _reports.Clear(); return Results.Ok(); });
        }
    }
}
