// Stand-in for the analytics service's HTTP API (Amplitude's /2/httpapi and /batch): logs every event
// that arrives and keeps them in memory, listed at GET /sinks/analytics (DELETE clears).
using System.Text.Json.Nodes;

namespace StubServer
{
    public class SinksAnalytics : IModule
    {
        readonly List<JsonNode> _events = new List<JsonNode>();

        public void Map(WebApplication app)
        {
            var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("AnalyticsSink");

            async Task<IResult> Receive(HttpRequest req)
            {
                string body = await new StreamReader(req.Body).ReadToEndAsync();
                JsonNode root;
                try { root = JsonNode.Parse(body); }
                catch (System.Text.Json.JsonException) { root = null; }
                // Only the events array is checked here, so a request with no api_key is accepted
                // and logged; Amplitude's own API rejects such a request with status 400.
                if (root?["events"] is not JsonArray events)
                    return Results.Json(new { code = 400, error = "Invalid request body: expected api_key and events" }, statusCode: 400);

                foreach (var ev in events)
                {
                    log.LogInformation("analytics {Path} {Event} user={User} device={Device} props={Props}",
                        req.Path.Value, (string)ev?["event_type"], (string)ev?["user_id"] ?? "-", (string)ev?["device_id"] ?? "-",
                        ev?["event_properties"]?.ToJsonString() ?? "{}");
                    var kept = ev?.DeepClone() ?? new JsonObject();
                    if (kept is JsonObject o) { o["api_key"] = (string)root["api_key"]; o["endpoint"] = req.Path.Value; }
                    lock (_events) _events.Add(kept);
                }
                return Results.Json(new
                {
                    code = 200,
                    events_ingested = events.Count,
                    payload_size_bytes = body.Length,
                    server_upload_time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                });
            }

            app.MapPost("/2/httpapi", Receive);
            app.MapPost("/batch", Receive);
            app.MapGet("/sinks/analytics", () => { lock (_events) return Results.Text(new JsonArray(_events.Select(e => e.DeepClone()).ToArray()).ToJsonString(), "application/json"); });
            app.MapDelete("/sinks/analytics", () => { lock (_events) _events.Clear(); return Results.Ok(); });
        }
    }
}
