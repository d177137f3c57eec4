// Stand-in for the account and game backend's data: accounts, OAuth tokens, sent mails, buddies,
// game data per user and game, and leaderboards per game, board and period, all held in memory.
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace StubServer
{
    /// <summary>
    /// Keeps accounts, OAuth access and refresh tokens, one-use mail tokens with a log of the mails
    /// that carried them, buddy pairs, per-user game data and leaderboards in memory behind one
    /// lock, so nothing survives a restart. Sign-up and email changes log an activation mail whose
    /// token UseMailToken later spends, and a password reset through it also drops that user's
    /// refresh tokens. Refresh tokens never expire and are used up by TakeRefresh, while access
    /// tokens expire after AccessTokenSeconds and are dropped when checked late. Leaderboards keep
    /// one score per user for each game, board and period, and the latest published score replaces
    /// the earlier one.
    /// </summary>
    public class BackendAccount
    {
        public int Id;
        public string Login;
        public string Email;
        public string Password;
        public bool Validated;
        public bool Newsletter;
        public readonly HashSet<int> Buddies = new HashSet<int>();
    }

    public class BackendToken
    {
        public string Value;
        public string ClientId;
        public int? UserId;           // null: a token of the application itself (client credentials)
        public DateTime Expires;
    }

    public class BackendMail
    {
        public string To;
        public string Subject;
        public string Body;
        public string Token;
        public DateTime Sent;
    }

    public class BackendScore
    {
        public int UserId;
        public int Score;
        public DateTime When;
        public string Context;
    }

    /// <summary>The backend's state; every member locks the store, so handlers may run in parallel.</summary>
    public class BackendStore
    {
        public static readonly Regex EmailFormat = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        readonly object _lock = new object();
        readonly List<BackendAccount> _accounts = new List<BackendAccount>();
        readonly Dictionary<string, BackendToken> _accessTokens = new Dictionary<string, BackendToken>();
        readonly Dictionary<string, BackendToken> _refreshTokens = new Dictionary<string, BackendToken>();
        readonly Dictionary<string, (int userId, string kind)> _mailTokens = new Dictionary<string, (int, string)>();
        readonly List<BackendMail> _mails = new List<BackendMail>();
        readonly Dictionary<(int userId, string game), Dictionary<string, string>> _gameData = new Dictionary<(int, string), Dictionary<string, string>>();
        readonly Dictionary<(string game, string board, string period), Dictionary<int, BackendScore>> _boards =
            new Dictionary<(string, string, string), Dictionary<int, BackendScore>>();
        int _nextId = 1;

        /// <summary>Seconds an access token lives (setting STUBS_BACKEND_TOKEN_SECONDS, default 3600).</summary>
        public int AccessTokenSeconds { get; set; } =
            int.TryParse(Environment.GetEnvironmentVariable("STUBS_BACKEND_TOKEN_SECONDS"), out var s) && s > 0 ? s : 3600;

        static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();

        // ---- accounts ----

        public List<BackendAccount> Accounts() { lock (_lock) return _accounts.ToList(); }

        public BackendAccount Find(int id) { lock (_lock) return _accounts.FirstOrDefault(a => a.Id == id); }

        public BackendAccount FindByLogin(string login)
        {
            lock (_lock) return _accounts.FirstOrDefault(a => string.Equals(a.Login, login, StringComparison.OrdinalIgnoreCase));
        }

        public BackendAccount FindByEmail(string email)
        {
            lock (_lock) return _accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The account whose login or email is the given name, when the password matches.</summary>
        public BackendAccount CheckPassword(string name, string password)
        {
            lock (_lock)
            {
                var a = FindByEmail(name) ?? FindByLogin(name);
                return a != null && a.Password == password ? a : null;
            }
        }

        /// <summary>Creates an account, or says in words why not.</summary>
        public BackendAccount SignUp(string login, string password, string email, bool newsletter, out string refusal)
        {
            refusal = null;
            login = login?.Trim();
            email = email?.Trim();
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(email))
                refusal = "A login, an email and a password are all needed.";
            else if (login.Length < 4 || login.Length > 32)
                refusal = "The login must have 4 to 32 characters.";
            else if (login.Any(c => "()#|@^*%§!?:;.,$~".Contains(c) || char.IsWhiteSpace(c)))
                refusal = "The login cannot contain spaces or ()#|@^*%§!?:;.,$~";
            else if (!EmailFormat.IsMatch(email))
                refusal = "The email address is not valid.";
            else if (password.Length < BackendPasswords.MinimumLength)
                refusal = $"The password must have at least {BackendPasswords.MinimumLength} characters.";
            else if (BackendPasswords.Score(password) < 2)
                refusal = "The password is too weak.";
            if (refusal != null) return null;
            lock (_lock)
            {
                if (FindByLogin(login) != null) { refusal = "This login is already in use."; return null; }
                if (FindByEmail(email) != null) { refusal = "This email address is already in use."; return null; }
                var a = new BackendAccount { Id = _nextId++, Login = login, Email = email, Password = password, Newsletter = newsletter };
                _accounts.Add(a);
                SendMail(a, "activation", "Activate your account");
                return a;
            }
        }

        /// <summary>Accounts whose login (or email) is the given one, ignoring case.</summary>
        public List<BackendAccount> Search(string login, string email)
        {
            lock (_lock)
                return _accounts.Where(a => login != null ? string.Equals(a.Login, login, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)).OrderBy(a => a.Id).ToList();
        }

        /// <summary>Sets the email (no longer validated when it changed) and sends the activation mail.</summary>
        public string UpdateEmail(BackendAccount a, string email)
        {
            email = email?.Trim();
            if (string.IsNullOrEmpty(email) || !EmailFormat.IsMatch(email)) return "The email address is not valid.";
            lock (_lock)
            {
                var other = FindByEmail(email);
                if (other != null && other != a) return "This email address is already in use.";
                if (!string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)) a.Validated = false;
                a.Email = email;
                SendMail(a, "activation", a.Validated ? "Your email address" : "Activate your account");
            }
            return null;
        }

        public void SendPasswordReset(BackendAccount a)
        {
            lock (_lock) SendMail(a, "reset", "Reset your password");
        }

        /// <summary>Uses a mailed token: "activation" validates the account, "reset" sets the new password.</summary>
        public string UseMailToken(string token, string kind, string newPassword)
        {
            lock (_lock)
            {
                if (token == null || !_mailTokens.TryGetValue(token, out var t) || t.kind != kind) return "Unknown or used token.";
                var a = Find(t.userId);
                if (kind == "reset")
                {
                    if (string.IsNullOrEmpty(newPassword) || newPassword.Length < BackendPasswords.MinimumLength || BackendPasswords.Score(newPassword) < 2)
                        return "The password is too weak.";
                    a.Password = newPassword;
                    foreach (var r in _refreshTokens.Where(r => r.Value.UserId == a.Id).Select(r => r.Key).ToList()) _refreshTokens.Remove(r);
                }
                else a.Validated = true;
                _mailTokens.Remove(token);
                return null;
            }
        }

        void SendMail(BackendAccount a, string kind, string subject)
        {
            var token = NewSecret();
            _mailTokens[token] = (a.Id, kind);
            var link = kind == "reset" ? $"/api/v1/users/password/reset/confirm (token {token})" : $"/api/v1/users/activate?token={token}";
            _mails.Add(new BackendMail { To = a.Email, Subject = subject, Body = $"Hello {a.Login}, {subject.ToLowerInvariant()}: {link}", Token = token, Sent = DateTime.UtcNow });
        }

        public List<BackendMail> Mails(string to)
        {
            lock (_lock) return _mails.Where(m => to == null || string.Equals(m.To, to, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        // ---- tokens ----

        public BackendToken IssueAccess(string clientId, int? userId)
        {
            lock (_lock)
            {
                var t = new BackendToken { Value = NewSecret(), ClientId = clientId, UserId = userId, Expires = DateTime.UtcNow.AddSeconds(AccessTokenSeconds) };
                _accessTokens[t.Value] = t;
                return t;
            }
        }

        public BackendToken IssueRefresh(string clientId, int userId)
        {
            lock (_lock)
            {
                var t = new BackendToken { Value = NewSecret(), ClientId = clientId, UserId = userId, Expires = DateTime.MaxValue };
                _refreshTokens[t.Value] = t;
                return t;
            }
        }

        /// <summary>Takes a refresh token (it is used up: a new one comes with the new access token).</summary>
        public BackendToken TakeRefresh(string value, string clientId)
        {
            lock (_lock)
            {
                if (value == null || !_refreshTokens.TryGetValue(value, out var t) || t.ClientId != clientId || Find(t.UserId.Value) == null) return null;
                _refreshTokens.Remove(value);
                return t;
            }
        }

        public void Revoke(string value)
        {
            lock (_lock)
            {
                if (value == null) return;
                _refreshTokens.Remove(value);
                _accessTokens.Remove(value);
            }
        }

        public BackendToken CheckAccess(string value)
        {
            lock (_lock)
            {
                if (value == null || !_accessTokens.TryGetValue(value, out var t)) return null;
                if (t.Expires <= DateTime.UtcNow) { _accessTokens.Remove(value); return null; }
                return t;
            }
        }

        public int ExpireAccessTokens()
        {
            lock (_lock) { int n = _accessTokens.Count; _accessTokens.Clear(); return n; }
        }

        // ---- buddies ----

        public bool AddBuddies(int a, int b)
        {
            lock (_lock)
            {
                var x = Find(a); var y = Find(b);
                if (x == null || y == null || a == b) return false;
                x.Buddies.Add(b); y.Buddies.Add(a);
                return true;
            }
        }

        public List<BackendAccount> Buddies(BackendAccount a)
        {
            lock (_lock) return a.Buddies.Select(Find).Where(b => b != null).OrderBy(b => b.Login, StringComparer.OrdinalIgnoreCase).ToList();
        }

        // ---- game data ----

        public Dictionary<string, string> GetGameData(int userId, string game)
        {
            lock (_lock) return _gameData.TryGetValue((userId, game), out var d) ? new Dictionary<string, string>(d) : new Dictionary<string, string>();
        }

        /// <summary>Writes the given keys over the stored ones (other keys stay) and gives back the whole map.</summary>
        public Dictionary<string, string> SetGameData(int userId, string game, Dictionary<string, string> values)
        {
            lock (_lock)
            {
                if (!_gameData.TryGetValue((userId, game), out var d)) _gameData[(userId, game)] = d = new Dictionary<string, string>();
                foreach (var kv in values) d[kv.Key] = kv.Value;
                return new Dictionary<string, string>(d);
            }
        }

        // ---- leaderboards ----

        /// <summary>The board's scores in rank order: highest first, then the earlier, then the lower id.</summary>
        public List<BackendScore> Ranking(string game, string board, string period)
        {
            lock (_lock)
            {
                if (!_boards.TryGetValue((game, board, period), out var b)) return new List<BackendScore>();
                return b.Values.OrderByDescending(s => s.Score).ThenBy(s => s.When).ThenBy(s => s.UserId).ToList();
            }
        }

        /// <summary>Sets the user's score on the board (the latest published one counts).</summary>
        public void Publish(string game, string board, string period, int userId, int score, DateTime when, string context)
        {
            lock (_lock)
            {
                if (!_boards.TryGetValue((game, board, period), out var b)) _boards[(game, board, period)] = b = new Dictionary<int, BackendScore>();
                b[userId] = new BackendScore { UserId = userId, Score = score, When = when, Context = context };
            }
        }

        /// <summary>Adds count made-up validated players with scores to a board (for trying out paging).</summary>
        public int Seed(string game, string board, string period, int count)
        {
            var rnd = new Random(count * 31 + board.Length);
            lock (_lock)
            {
                for (int i = 0; i < count; i++)
                {
                    var n = _nextId;
                    var a = new BackendAccount { Id = _nextId++, Login = $"player{n:D3}", Email = $"player{n:D3}@example.com", Password = NewSecret(), Validated = true };
                    _accounts.Add(a);
                    Publish(game, board, period, a.Id, rnd.Next(1, 400) * 5, DateTime.UtcNow.AddMinutes(-rnd.Next(1, 100000)), null);
                }
            }
            return count;
        }
    }
}
