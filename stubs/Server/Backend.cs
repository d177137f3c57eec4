// Stand-in for the account and game backend that the game's TorsaNix endpoints call: OAuth tokens
// (password, refresh and client-credentials grants), accounts, buddies, game data and leaderboards.
// Every /api route wants "Authorization: Bearer <access token>"; the /backend routes are for people
// and tests (accounts, sent mails, seeding boards, making buddies, expiring tokens), not for the game.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StubServer
{
    public class Backend : IModule
    {
        readonly BackendStore _store = new BackendStore();
        ILogger _log;

        // ---- answers ----

        static IResult OAuthError(int status, string error, string description) =>
            Results.Json(new { error, error_description = description }, statusCode: status);

        /// <summary>An API error: a code (API001 bad request, API002 no such user, API003 email in use,
        /// API004 no score on the board, API005 a signed-in user is needed) and words.</summary>
        static IResult ApiError(int status, string code, string message) =>
            Results.Json(new { error_code = code, error = message, status }, statusCode: status);

        static object UserJson(BackendAccount a, bool full) => new
        {
            userId = a.Id,
            loginName = a.Login,
            email = full ? a.Email : null,
            validated = full ? a.Validated : (bool?)null,
        };

        static string AvatarUrl(HttpRequest req, int id)
        {
            // Behind the HTTP stand-ins' redirect the game asked for its outside host; point it there again.
            var host = req.Headers["X-Original-Host"].ToString();
            return string.IsNullOrEmpty(host) ? $"{req.Scheme}://{req.Host}/avatars/{id}.gif" : $"https://{host}/avatars/{id}.gif";
        }

        object PlayerJson(HttpRequest req, BackendAccount a, int rank, BackendScore s) => new
        {
            id = a.Id,
            rank,
            score = s?.Score ?? 0,
            name = a.Login,
            avatar = AvatarUrl(req, a.Id),
            context = s?.Context,
            when = s?.When,
        };

        static object Page<T>(List<T> all, int start, int size)
        {
            if (start < 0) start = 0;
            var part = all.Skip(start).Take(size < 0 ? int.MaxValue : size).ToList();
            return new { elements = part, totalElement = all.Count, start, size = part.Count };
        }

        static int QueryInt(HttpRequest req, string name, int fallback) =>
            int.TryParse(req.Query[name].ToString(), out var v) ? v : fallback;

        static async Task<JsonNode> Body(HttpRequest req)
        {
            try { return JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()); }
            catch (JsonException) { return null; }
        }

        /// <summary>The bearer token of the request when it is live (and belongs to a user, when asked).</summary>
        BackendToken Bearer(HttpRequest req, bool userNeeded, out IResult refusal, out BackendAccount user)
        {
            refusal = null;
            user = null;
            var h = req.Headers.Authorization.ToString();
            var token = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? _store.CheckAccess(h.Substring(7).Trim()) : null;
            if (token == null)
            {
                refusal = OAuthError(401, "invalid_token", string.IsNullOrEmpty(h) ? "An access token is needed." : "The access token is unknown or has expired.");
                return null;
            }
            if (token.UserId != null) user = _store.Find(token.UserId.Value);
            if (userNeeded && user == null)
            {
                refusal = ApiError(403, "API005", "A signed-in user is needed.");
                return null;
            }
            return token;
        }

        // ---- routes ----

        public void Map(WebApplication app)
        {
            _log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Backend");

            app.MapPost("/oauth/token", Token);
            app.MapPost("/oauth/revoke", async (HttpRequest req) =>
            {
                var form = req.HasFormContentType ? await req.ReadFormAsync() : null;
                _store.Revoke(form?["token"].ToString());
                return Results.Ok();
            });

            app.MapPost("/api/v1/users", async (HttpRequest req) =>
            {
                if (Bearer(req, false, out var refusal, out _) == null) return refusal;
                var b = await Body(req);
                var a = _store.SignUp((string)b?["login"], (string)b?["password"], (string)b?["email"], (bool?)b?["newsletter"] ?? false, out var why);
                if (a == null) { _log.LogInformation("sign-up refused: {Why}", why); return OAuthError(400, "invalid_request", why); }
                _log.LogInformation("signed up user {Id} {Login} <{Email}>; activation mail sent", a.Id, a.Login, a.Email);
                return Results.Json(UserJson(a, true), statusCode: 201);
            });

            app.MapGet("/api/v1/users/me", (HttpRequest req) =>
                Bearer(req, true, out var refusal, out var user) == null ? refusal : Results.Json(UserJson(user, true)));

            app.MapGet("/api/v1/users/search/login", (HttpRequest req) =>
            {
                if (Bearer(req, false, out var refusal, out _) == null) return refusal;
                var login = req.Query["login"].ToString();
                if (string.IsNullOrEmpty(login)) return ApiError(400, "API001", "A login to search for is needed.");
                var found = _store.Search(login, null).Select(a => UserJson(a, false)).ToList();
                return Results.Json(Page(found, QueryInt(req, "start", 0), QueryInt(req, "size", -1)));
            });

            app.MapGet("/api/v1/users/search/email", (HttpRequest req) =>
            {
                if (Bearer(req, false, out var refusal, out _) == null) return refusal;
                var email = req.Query["email"].ToString();
                if (string.IsNullOrEmpty(email)) return ApiError(400, "API001", "An email to search for is needed.");
                var found = _store.Search(null, email).Select(a => UserJson(a, false)).ToList();
                return Results.Json(Page(found, QueryInt(req, "start", 0), QueryInt(req, "size", -1)));
            });

            app.MapPut("/api/v1/users/me/email", async (HttpRequest req) =>
            {
                if (Bearer(req, true, out var refusal, out var user) == null) return refusal;
                var b = await Body(req);
                var why = _store.UpdateEmail(user, (string)b?["email"]);
                if (why != null) return ApiError(400, why.Contains("in use") ? "API003" : "API001", why);
                _log.LogInformation("email of user {Id} set to <{Email}>; activation mail sent", user.Id, user.Email);
                return Results.NoContent();
            });

            app.MapPost("/api/v1/users/{id:int}/password/reset", (HttpRequest req, int id) =>
            {
                if (Bearer(req, false, out var refusal, out _) == null) return refusal;
                var a = _store.Find(id);
                if (a == null) return ApiError(404, "API002", "There is no such user.");
                _store.SendPasswordReset(a);
                _log.LogInformation("password reset mail sent to user {Id} <{Email}>", a.Id, a.Email);
                return Results.NoContent();
            });

            // Where the mailed links lead (a person's browser, not the game).
            app.MapGet("/api/v1/users/activate", (HttpRequest req) =>
            {
                var why = _store.UseMailToken(req.Query["token"].ToString(), "activation", null);
                return why == null ? Results.Text("Your account is activated.") : ApiError(400, "API001", why);
            });
            app.MapPost("/api/v1/users/password/reset/confirm", async (HttpRequest req) =>
            {
                var b = await Body(req);
                var why = _store.UseMailToken((string)b?["token"], "reset", (string)b?["password"]);
                return why == null ? Results.NoContent() : ApiError(400, "API001", why);
            });

            app.MapGet("/api/v1/users/me/buddies", (HttpRequest req) =>
            {
                if (Bearer(req, true, out var refusal, out var user) == null) return refusal;
                var buddies = _store.Buddies(user).Select(b => PlayerJson(req, b, 0, null)).ToList();
                return Results.Json(Page(buddies, QueryInt(req, "start", 0), QueryInt(req, "size", -1)));
            });

            app.MapGet("/api/v1/games/{game}/data", (HttpRequest req, string game) =>
                Bearer(req, true, out var refusal, out var user) == null ? refusal : Results.Json(_store.GetGameData(user.Id, game)));

            app.MapPut("/api/v1/games/{game}/data", async (HttpRequest req, string game) =>
            {
                if (Bearer(req, true, out var refusal, out var user) == null) return refusal;
                var b = await Body(req) as JsonObject;
                if (b == null) return ApiError(400, "API001", "A JSON object of strings is needed.");
                var values = new Dictionary<string, string>();
                foreach (var kv in b) values[kv.Key] = kv.Value?.GetValueKind() == JsonValueKind.String ? (string)kv.Value : kv.Value?.ToJsonString();
                _log.LogInformation("game data of user {Id} for {Game}: {Keys}", user.Id, game, string.Join(", ", values.Keys));
                return Results.Json(_store.SetGameData(user.Id, game, values));
            });

            app.MapGet("/api/v1/games/{game}/leaderboards/{board}/{period}", (HttpRequest req, string game, string board, string period) =>
            {
                if (Bearer(req, false, out var refusal, out _) == null) return refusal;
                var ranking = _store.Ranking(game, board, period);
                var rows = ranking.Select((s, i) => PlayerJson(req, _store.Find(s.UserId), i + 1, s)).ToList();
                return Results.Json(Page(rows, QueryInt(req, "start", 0), QueryInt(req, "size", -1)));
            });

            app.MapGet("/api/v1/games/{game}/leaderboards/{board}/{period}/users/{userId:int}", (HttpRequest req, string game, string board, string period, int userId) =>
            {
                if (Bearer(req, false, out var refusal, out _) == null) return refusal;
                var a = _store.Find(userId);
                if (a == null) return ApiError(404, "API002", "There is no such user.");
                var ranking = _store.Ranking(game, board, period);
                int i = ranking.FindIndex(s => s.UserId == userId);
                if (i < 0) return ApiError(404, "API004", "This user has no score on this leaderboard.");
                return Results.Json(PlayerJson(req, a, i + 1, ranking[i]));
            });

            app.MapPost("/api/v1/games/{game}/leaderboards/{board}/{period}", async (HttpRequest req, string game, string board, string period) =>
            {
                if (Bearer(req, true, out var refusal, out var user) == null) return refusal;
                var b = await Body(req);
                int? score = null;
                try { score = (int?)b?["score"]; } catch (Exception) { }
                if (score == null || score < 0) return ApiError(400, "API001", "A score of zero or more is needed.");
                DateTime when = DateTime.UtcNow;
                try { if (b?["when"] != null) when = ((DateTime)b["when"]).ToUniversalTime(); } catch (Exception) { }
                _store.Publish(game, board, period, user.Id, score.Value, when, (string)b?["context"]);
                var ranking = _store.Ranking(game, board, period);
                int i = ranking.FindIndex(s => s.UserId == user.Id);
                _log.LogInformation("score {Score} of user {Id} on {Game}/{Board}/{Period}: rank {Rank}", score, user.Id, game, board, period, i + 1);
                return Results.Json(PlayerJson(req, user, i + 1, ranking[i]));
            });

            // A 1x1 GIF for every player's picture.
            app.MapGet("/avatars/{name}", () => Results.Bytes(Convert.FromBase64String("R0lGODlhAQABAIAAAP///wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw=="), "image/gif"));

            // ---- for people and tests ----
            app.MapGet("/backend/mails", (HttpRequest req) =>
                Results.Json(_store.Mails(req.Query.ContainsKey("to") ? req.Query["to"].ToString() : null)
                    .Select(m => new { to = m.To, subject = m.Subject, body = m.Body, token = m.Token, sent = m.Sent })));
            app.MapPost("/backend/seed", async (HttpRequest req) =>
            {
                var b = await Body(req);
                string game = (string)b?["game"], board = (string)b?["board"], period = (string)b?["period"] ?? "ever";
                int count = (int?)b?["count"] ?? 40;
                if (string.IsNullOrEmpty(game) || string.IsNullOrEmpty(board)) return Results.BadRequest("game and board are needed");
                _store.Seed(game, board, period, count);
                return Results.Json(new { game, board, period, total = _store.Ranking(game, board, period).Count });
            });
            app.MapPost("/backend/buddies", async (HttpRequest req) =>
            {
                var b = await Body(req);
                var x = FindAccount((string)b?["user"]); var y = FindAccount((string)b?["buddy"]);
                if (x == null || y == null || !_store.AddBuddies(x.Id, y.Id)) return Results.BadRequest("two different known users (id, login or email) are needed");
                return Results.Json(new { user = x.Id, buddy = y.Id });
            });
            app.MapGet("/backend/users", () =>
                Results.Json(_store.Accounts().Select(a => new { userId = a.Id, loginName = a.Login, email = a.Email, validated = a.Validated, newsletter = a.Newsletter, buddies = a.Buddies.ToArray() })));
            app.MapPost("/backend/expire-tokens", () => Results.Json(new { expired = _store.ExpireAccessTokens() }));
        }

        BackendAccount FindAccount(string s) =>
            s == null ? null : int.TryParse(s, out var id) ? _store.Find(id) : _store.FindByEmail(s) ?? _store.FindByLogin(s);

        async Task<IResult> Token(HttpRequest req)
        {
            if (!req.HasFormContentType) return OAuthError(400, "invalid_request", "The request must be form-encoded.");
            var form = await req.ReadFormAsync();
            string grant = form["grant_type"], clientId = form["client_id"];
            if (string.IsNullOrEmpty(clientId)) return OAuthError(401, "invalid_client", "The client is unknown.");
            switch (grant)
            {
                case "client_credentials":
                {
                    var t = _store.IssueAccess(clientId, null);
                    return Results.Json(new { access_token = t.Value, token_type = "bearer", expires_in = _store.AccessTokenSeconds });
                }
                case "password":
                {
                    var a = _store.CheckPassword(form["username"], form["password"]);
                    if (a == null)
                    {
                        _log.LogInformation("sign-in refused for {Name}", (string)form["username"]);
                        return OAuthError(400, "invalid_grant", "The login, email or password is wrong.");
                    }
                    _log.LogInformation("user {Id} {Login} signed in", a.Id, a.Login);
                    return Tokens(clientId, a.Id);
                }
                case "refresh_token":
                {
                    var r = _store.TakeRefresh(form["refresh_token"], clientId);
                    if (r == null) return OAuthError(400, "invalid_grant", "The refresh token is unknown or has been revoked.");
                    return Tokens(clientId, r.UserId.Value);
                }
                default:
                    return OAuthError(400, "unsupported_grant_type", "The grant type is not supported.");
            }
        }

        IResult Tokens(string clientId, int userId)
        {
            var access = _store.IssueAccess(clientId, userId);
            var refresh = _store.IssueRefresh(clientId, userId);
            return Results.Json(new { access_token = access.Value, token_type = "bearer", expires_in = _store.AccessTokenSeconds, refresh_token = refresh.Value, user_id = userId });
        }
    }
}
