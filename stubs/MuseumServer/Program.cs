// Stand-in for the museum's web hosts (www.museum-api.example and assets.example), reached as an http proxy.
using System.Net;

if (args.Length < 1 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: MuseumServer <port> [assetsDir] [dataDir]");
    return 2;
}
string assetsDir = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "assets"));
string dataDir = Path.GetFullPath(args.Length > 2 ? args[2] : Directory.GetCurrentDirectory());

var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
var app = builder.Build();

var api = new Api(Path.Combine(dataDir, "sms.txt"));
app.Run(ctx => ctx.Request.Host.Host.ToLowerInvariant() switch
{
    "www.museum-api.example" => api.Handle(ctx),
    "assets.example" => Assets.Handle(ctx, assetsDir),
    _ => Api.NotFound(ctx)
});

await app.StartAsync();
Console.WriteLine("MuseumServer listening on http://127.0.0.1:" + port);
await app.WaitForShutdownAsync();
return 0;

// assets.example: files from the assets folder, read from disk on every request
static class Assets
{
    public static async Task Handle(HttpContext ctx, string root)
    {
        string file = Path.GetFullPath(Path.Combine(root, ctx.Request.Path.Value.TrimStart('/')));
        if (!HttpMethods.IsGet(ctx.Request.Method) || !file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file))
        {
            await Api.NotFound(ctx);
            return;
        }
        byte[] bytes = await File.ReadAllBytesAsync(file);
        ctx.Response.ContentType = Path.GetExtension(file).ToLowerInvariant() switch
        {
            ".json" => "application/json",
            ".xml" => "text/xml",
            ".jpg" => "image/jpeg",
            _ => "application/octet-stream"
        };
        ctx.Response.ContentLength = bytes.Length;
        await ctx.Response.Body.WriteAsync(bytes);
    }
}
