// Stand-in for the museum's web hosts: the www.museum-api.example log-in and register calls, users kept in memory.
using System.Security.Cryptography;
using System.Text.Json;

class Api
{
    readonly object gate = new object();
    readonly Dictionary<string, (string password, string phone)> users = new Dictionary<string, (string, string)>();
    readonly Dictionary<string, string> codes = new Dictionary<string, string>(); // phone -> last code sent
    readonly string smsFile;

    public Api(string smsFile)
    {
        this.smsFile = smsFile;
    }

    public static Task NotFound(HttpContext ctx)
    {
        ctx.Response.StatusCode = 404;
        return Task.CompletedTask;
    }

    public async Task Handle(HttpContext ctx)
    {
        if (!HttpMethods.IsPost(ctx.Request.Method))
        {
            await NotFound(ctx);
            return;
        }
        IFormCollection form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
        string F(string key) => form[key].ToString();
        object answer;
        lock (gate)
        {
            answer = ctx.Request.Path.Value switch
            {
                "/api/login/ScienceBigBangVinciLogin/" => Login(F("username"), F("password")),
                "/api/vinci_comment/comment/comment" => SendCode(F("username"), F("phone")),
                "/api/vinci_comment/comment/register" => Register(F("username"), F("password"), F("phone"), F("yzm")),
                _ => null
            };
        }
        if (answer == null)
        {
            await NotFound(ctx);
            return;
        }
        ctx.Response.ContentType = "application/json";
        await ctx.Response.WriteAsync(JsonSerializer.Serialize(answer));
    }

    static object Fail(string error) => new { state = false, error };

    static bool Empty(params string[] fields) => fields.Any(string.IsNullOrEmpty);

    bool PhoneTaken(string phone) => users.Values.Any(u => u.phone == phone);

    object Login(string username, string password)
    {
        if (Empty(username, password))
            return Fail("request_parameter_error");
        if (!users.TryGetValue(username, out var u) || u.password != password)
            return Fail("validation_fail");
        return new { state = true, session = Guid.NewGuid().ToString("N"), user_info = new { username } };
    }

    object SendCode(string username, string phone)
    {
        if (Empty(username, phone))
            return Fail("para_null");
        if (users.ContainsKey(username))
            return Fail("user_exists");
        if (PhoneTaken(phone))
            return Fail("phone_exists");
        string code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
        codes[phone] = code;
        Console.WriteLine("SMS " + phone + " " + code);
        File.AppendAllText(smsFile, phone + " " + code + "\n");
        return new { state = true };
    }

    object Register(string username, string password, string phone, string yzm)
    {
        if (Empty(username, password, phone, yzm))
            return Fail("para_null");
        if (!codes.TryGetValue(phone, out string code) || code != yzm)
            return Fail("verify_error");
        if (users.ContainsKey(username))
            return Fail("user_exists");
        if (PhoneTaken(phone))
            return Fail("phone_exists");
        users[username] = (password, phone);
        return new { state = true };
    }
}
