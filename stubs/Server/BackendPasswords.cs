// Stand-in for the password strength check (POST /passwords/strength, form field pw, header x-api-key): a score
// of 0-4 from the length and the kinds of characters, in the shape of ApiEvaluatePasswordResponse.
namespace StubServer
{
    /// <summary>
    /// Scores a password from its length, its kinds of characters and a short list of common
    /// passwords, and answers any form POST that carries a non-empty x-api-key with a reply that
    /// has the field names of zxcvbn's result.
    /// </summary>
    public class BackendPasswords : IModule
    {
        public const int MinimumLength = 6;

        static readonly string[] Common = { "password", "passw0rd", "123456", "12345678", "123456789", "qwerty", "azerty", "letmein", "iloveyou", "abc123", "111111", "000000", "admin", "welcome" };

        static int Kinds(string pw) =>
            (pw.Any(char.IsLower) ? 1 : 0) + (pw.Any(char.IsUpper) ? 1 : 0) + (pw.Any(char.IsDigit) ? 1 : 0) + (pw.Any(c => !char.IsLetterOrDigit(c)) ? 1 : 0);

        /// <summary>0 (too guessable) to 4 (very unguessable).</summary>
        public static int Score(string pw)
        {
            if (string.IsNullOrEmpty(pw) || pw.Length <= 4 || Common.Contains(pw.ToLowerInvariant()) || pw.Distinct().Count() <= 2) return 0;
            // zxcvbn derives its score from its guess estimate, but here score and guesses come
            // from separate rules and can disagree.
            int score = Kinds(pw) - 1 + (pw.Length >= 8 ? 1 : 0) + (pw.Length >= 12 ? 1 : 0);
            if (pw.Length < MinimumLength) score = Math.Min(score, 1);
            return Math.Clamp(score, 0, 4);
        }

        static double Guesses(string pw)
        {
            int pool = (pw.Any(char.IsLower) ? 26 : 0) + (pw.Any(char.IsUpper) ? 26 : 0) + (pw.Any(char.IsDigit) ? 10 : 0) + (pw.Any(c => !char.IsLetterOrDigit(c)) ? 33 : 0);
            if (Score(pw) == 0) return Math.Max(1, Math.Min(1000, Math.Pow(Math.Max(pool, 1), Math.Min(pw.Length, 2))));
            return Math.Pow(Math.Max(pool, 1), pw.Length) / 2;
        }

        static string Display(double seconds)
        {
            if (seconds < 1) return "less than a second";
            var units = new (double s, string name)[] { (31536000d * 100, "centuries"), (31536000, "years"), (2592000, "months"), (86400, "days"), (3600, "hours"), (60, "minutes"), (1, "seconds") };
            foreach (var u in units)
                if (seconds >= u.s)
                {
                    if (u.name == "centuries") return "centuries";
                    double n = Math.Floor(seconds / u.s);
                    return n == 1 ? $"1 {u.name.TrimEnd('s')}" : $"{n} {u.name}";
                }
            return "less than a second";
        }

        public static object Evaluate(string pw)
        {
            pw ??= "";
            int score = Score(pw);
            double g = Guesses(pw);
            var rates = new[] { 1e10, 1e4, 10, 100 / 3600d };
            string warning = score >= 2 ? "" : pw.Length < MinimumLength ? "This is a very short password." :
                Common.Contains(pw.ToLowerInvariant()) ? "This is a very common password." : "Add another word or two; mix letters, digits and symbols.";
            // calc_time is always 1 here, whereas zxcvbn reports the time it measured, in
            // milliseconds.
            return new
            {
                calc_time = 1,
                guesses = (int)Math.Min(int.MaxValue, g),
                guesses_log10 = Math.Log10(g),
                password = pw,
                score,
                crack_times_display = new
                {
                    offline_fast_hashing_1e10_per_second = Display(g / rates[0]),
                    offline_slow_hashing_1e4_per_second = Display(g / rates[1]),
                    online_no_throttling_10_per_second = Display(g / rates[2]),
                    online_throttling_100_per_hour = Display(g / rates[3]),
                },
                crack_times_seconds = new
                {
                    offline_fast_hashing_1e10_per_second = g / rates[0],
                    offline_slow_hashing_1e4_per_second = g / rates[1],
                    online_no_throttling_10_per_second = g / rates[2],
                    online_throttling_100_per_hour = g / rates[3],
                },
                feedback = new
                {
                    suggestions = score >= 2 ? new string[0] : new[] { "Use a longer password.", "Mix capitals, digits and symbols." },
                    warning,
                },
            };
        }

        public void Map(WebApplication app)
        {
            app.MapPost("/passwords/strength", async (HttpRequest req) =>
            {
                if (string.IsNullOrEmpty(req.Headers["x-api-key"].ToString()))
                    return Results.Json(new { message = "Forbidden" }, statusCode: 403);
                if (!req.HasFormContentType) return Results.Json(new { message = "The password goes in a form body." }, statusCode: 400);
                return Results.Json(Evaluate((await req.ReadFormAsync())["pw"].ToString()));
            });
        }
    }
}
