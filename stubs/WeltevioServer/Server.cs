// Stand-in for the Weltevio servers: the operations the shell calls as POST {server}/{operationName}
// with a JSON body, answered from data.json (users, menus) and state kept in memory.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace WeltevioServer
{
    /// <summary>
    /// Builds the server stand-in. Each instance reads its own copy of the data, so failed
    /// attempts, second-factor codes and changed passwords live only as long as the instance.
    /// </summary>
    public static class Server
    {
        #region Data
        private class Data
        {
            public int CodeLifetimeSeconds { get; set; }
            public int MaxPasswordFailures { get; set; }
            public int LockMinutes { get; set; }
            public List<User> Users { get; set; }
            public Dictionary<int, List<MenuItem>> Menus { get; set; }

            public User Find(string userName) => Users.Find(u => u.UserName == userName);
        }

        private class User
        {
            public int AppUserId { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public int ApplicantId { get; set; }
            public List<string> Roles { get; set; }
            public string SecurityQuestion { get; set; }
            public string Mobile { get; set; }
            public bool ForceChangePassword { get; set; }
            public bool Disabled { get; set; }
            public byte[] Photo { get; set; }

            // In-memory state (fields, so the data file never sets them).
            public int _failures, _codeTries;
            public DateTime _lockedUntil, _codeExpires;
            public string _code;
        }

        private class MenuItem
        {
            public string Name { get; set; }
            public int Sequence { get; set; }
            public string ImageName { get; set; }
            public string PageHandler { get; set; }
            public List<MenuItem> ChildMenuItems { get; set; }
            /// <summary>The role a user needs to see the item; none = public.</summary>
            public string Role { get; set; }
            public string MinClientVersion { get; set; }
        }

        private record LoginRequest(string UserName, string Password, bool SendSecondFactor);
        private record ChangePasswordRequest(string Username, string NewPassword, string NewPasswordConfirmation, string OldPassword);
        private record GetSecurityQuestionRequest(string Username);
        private record AnswerSecurityQuestionRequest(int AppUserId, string SecurityAnswer);
        private record GetMenuItemRequest(int MenuId, string ClientVersion);

        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        #endregion

        #region Create
        /// <summary>
        /// Builds the server listening on <paramref name="url"/> with the data of
        /// <paramref name="dataFile"/> (default: data.json beside the program). Start or Run it.
        /// </summary>
        public static WebApplication Create(string url, string dataFile = null)
        {
            var data = JsonSerializer.Deserialize<Data>(
                File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json")), _json);
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();

            // One operation: the body read as TReq; with auth, the Basic credential must name an
            // enabled user with the current password, else 401.
            void Op<TReq>(string name, bool auth, Func<User, TReq, object> handle) =>
                app.MapPost("/" + name, async (HttpContext c) =>
                {
                    var request = await JsonSerializer.DeserializeAsync<TReq>(c.Request.Body, _json);
                    lock (data)
                    {
                        var user = auth ? Authenticate(data, c.Request.Headers.Authorization) : null;
                        return auth && user == null ? Results.Unauthorized() : Results.Json(handle(user, request), _json);
                    }
                });

            Op<LoginRequest>("Login", false, (_, r) => Login(data, r));
            Op<string[]>("SecondLogin", true, (u, p) => SecondLogin(u, p?.FirstOrDefault()));
            Op<ChangePasswordRequest>("ChangePassword", true, (u, r) => ChangePassword(u, r));
            Op<GetSecurityQuestionRequest>("GetSecurityQuestion", false, (_, r) =>
            {
                var u = data.Find(r.Username);
                return u == null || u.Disabled
                    ? new { IsError = true }
                    : new { IsError = false, u.SecurityQuestion, u.AppUserId };
            });
            Op<AnswerSecurityQuestionRequest>("AnswerSecurityQuestion", false, (_, r) => AnswerSecurityQuestion(data, r));
            Op<string[]>("GetPhotoByApplicantId", true, (_, p) =>
            {
                var u = data.Users.Find(x => x.ApplicantId.ToString() == p?.FirstOrDefault());
                return u == null ? new { IsError = true, Photo = (byte[])null } : new { IsError = false, u.Photo };
            });
            Op<GetMenuItemRequest>("GetPublicMenuItemsByClientVersion", false, (_, r) => Menu(data, r, new List<string>()));
            Op<GetMenuItemRequest>("GetMenuItemsByClientVersion", true, (u, r) => Menu(data, r, u.Roles));
            return app;
        }
        #endregion

        #region Operations
        private static User Authenticate(Data data, string header)
        {
            if (header == null || !header.StartsWith("Basic "))
                return null;
            string pair;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))); }
            catch (FormatException) { return null; }
            var i = pair.IndexOf(':');
            var user = i < 0 ? null : data.Find(pair.Substring(0, i));
            return user != null && !user.Disabled && user.Password == pair.Substring(i + 1) ? user : null;
        }

        /// <summary>The login response of both factors; the person only after the second.</summary>
        private static object LoginResponse(string errorCode, User user = null) => new
        {
            IsError = errorCode != null,
            ErrorCode = errorCode,
            Person = user == null ? null : new { user.FirstName, user.LastName, user.ApplicantId },
            Rolls = user?.Roles,
            ForceChangePassword = user?.ForceChangePassword ?? false
        };

        /// <summary>
        /// First factor: "-1" a request it cannot take (a username not of digits, or no second
        /// factor asked for), "2" wrong credentials, "3" locked (after MaxPasswordFailures wrong
        /// passwords, for LockMinutes), "4" disabled; success sends a new code by SMS.
        /// </summary>
        private static object Login(Data data, LoginRequest r)
        {
            if (!r.SendSecondFactor || !r.UserName.All(char.IsDigit))
                return LoginResponse("-1");
            var user = data.Find(r.UserName);
            if (user == null)
                return LoginResponse("2");
            if (user._lockedUntil > DateTime.UtcNow)
                return LoginResponse("3");
            if (user.Password != r.Password)
            {
                if (++user._failures < data.MaxPasswordFailures)
                    return LoginResponse("2");
                user._failures = 0;
                user._lockedUntil = DateTime.UtcNow.AddMinutes(data.LockMinutes);
                return LoginResponse("3");
            }
            if (user.Disabled)
                return LoginResponse("4");
            user._failures = 0;
            user._codeTries = 0;
            user._code = Random.Shared.Next(100000, 1000000).ToString();
            user._codeExpires = DateTime.UtcNow.AddSeconds(data.CodeLifetimeSeconds);
            Console.WriteLine($"SMS to {user.Mobile}: code {user._code}");
            return LoginResponse(null);
        }

        /// <summary>Second factor: "9" wrong code, "10" at the third wrong code, "11" expired or none.</summary>
        private static object SecondLogin(User user, string code)
        {
            if (user._code == null || DateTime.UtcNow > user._codeExpires)
            {
                user._code = null;
                return LoginResponse("11");
            }
            if (code != user._code)
            {
                if (++user._codeTries < 3)
                    return LoginResponse("9");
                user._code = null;
                return LoginResponse("10");
            }
            user._code = null;
            return LoginResponse(null, user);
        }

        private static object ChangePassword(User user, ChangePasswordRequest r)
        {
            if (r.Username != user.UserName || r.OldPassword != user.Password)
                return new { IsError = true, ErrorCode = "2" };
            if (string.IsNullOrEmpty(r.NewPassword) || r.NewPassword != r.NewPasswordConfirmation)
                return new { IsError = true, ErrorCode = "-1" };
            user.Password = r.NewPassword;
            user.ForceChangePassword = false;
            return new { IsError = false, ErrorCode = (string)null };
        }

        /// <summary>The answer is the mobile number; success sets a new password, sent by SMS, and unlocks.</summary>
        private static object AnswerSecurityQuestion(Data data, AnswerSecurityQuestionRequest r)
        {
            var user = data.Users.Find(u => u.AppUserId == r.AppUserId);
            if (user == null || user.Disabled || user.Mobile != r.SecurityAnswer)
                return new { IsError = true };
            user.Password = new string(Enumerable.Range(0, 4).Select(_ => (char)Random.Shared.Next('a', 'z' + 1)).ToArray())
                + Random.Shared.Next(1000, 10000);
            user._failures = 0;
            user._lockedUntil = default;
            Console.WriteLine($"SMS to {user.Mobile}: new password {user.Password}");
            return new { IsError = false };
        }

        private static object Menu(Data data, GetMenuItemRequest r, List<string> roles) =>
            data.Menus.TryGetValue(r.MenuId, out var items)
                ? new { IsError = false, MenuItems = Visible(items, roles, ParseVersion(r.ClientVersion)) }
                : new { IsError = true, MenuItems = (List<object>)null };

        /// <summary>The items (and their children) the roles allow, for a client of that version or later.</summary>
        private static List<object> Visible(List<MenuItem> items, List<string> roles, Version clientVersion) =>
            items?.Where(m => (m.Role == null || roles.Contains(m.Role)) && ParseVersion(m.MinClientVersion) <= clientVersion)
                .Select(m => (object)new
                {
                    m.Name,
                    Title = (string)null,
                    m.Sequence,
                    m.ImageName,
                    m.PageHandler,
                    ChildMenuItems = Visible(m.ChildMenuItems, roles, clientVersion)
                }).ToList();

        /// <summary>"1.0" and "1.0.0.0" compare equal; missing or unreadable is 0.0.0.0.</summary>
        private static Version ParseVersion(string text) =>
            Version.TryParse(text, out var v)
                ? new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0))
                : new Version(0, 0, 0, 0);
        #endregion
    }
}
