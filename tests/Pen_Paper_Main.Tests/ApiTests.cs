/*
 * Checks how Api joins request paths to Api.Base, posts JSON and returns reply bodies, against a
 * RecordingServer on the loopback. xUnit makes a new ApiTests for each test, so each test gets its
 * own server and its own saved Api.Base, which Dispose restores. A test sets Status or Reply
 * before its call and reads the recorded request after it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// Api.Base and SessionState are process-wide, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pen_Paper_Main.Tests;

/// <summary>
/// Listens on 127.0.0.1 at a free port, keeps the last request and answers it with Status and Reply.
/// </summary>
public sealed class RecordingServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Root { get; }
    public string Method = "", PathAndQuery = "", ContentType = "", Body = "";
    public int Status = 200;
    public string Reply = "{\"ok\":true}";

    public RecordingServer()
    {
        // Binding port 0 lets the OS pick an unused port; the probe reads that port back and stops
        // so HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Root = $"http://127.0.0.1:{port}/";
        // HttpListener prefixes must end with a slash, which is why Root ends with one and tests
        // append bases such as "api" without a leading one.
        _listener.Prefixes.Add(Root);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
            try { ctx = await _listener.GetContextAsync(); }
            catch { return; }
            // The request is recorded before the reply is written, so these fields already hold it
            // when the client's call returns; each later request overwrites them.
            Method = ctx.Request.HttpMethod;
            PathAndQuery = ctx.Request.Url!.PathAndQuery;
            ContentType = ctx.Request.ContentType ?? "";
            using (var reader = new StreamReader(ctx.Request.InputStream)) Body = await reader.ReadToEndAsync();
            ctx.Response.StatusCode = Status;
            await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(Reply));
            ctx.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

public class ApiTests : IDisposable
{
    private readonly RecordingServer _server = new();
    private readonly string _oldBase = Api.Base;

    public void Dispose()
    {
        Api.Base = _oldBase;
        _server.Dispose();
    }

    [Theory]
    [InlineData("api", "users.php?action=login")]
    [InlineData("api/", "users.php?action=login")]
    [InlineData("api", "/users.php?action=login")]
    [InlineData("api/", "/users.php?action=login")]
    public async Task RelativePathIsJoinedToBaseWithOneSlash(string basePath, string path)
    {
        Api.Base = _server.Root + basePath;

        Assert.Equal("{\"ok\":true}", await Api.GetStringAsync(path));
        Assert.Equal("GET", _server.Method);
        Assert.Equal("/api/users.php?action=login", _server.PathAndQuery);
    }

    [Fact]
    public async Task AbsoluteUrlIsUsedAsGiven()
    {
        Api.Base = _server.Root + "elsewhere";

        // Base points at /elsewhere, so a recorded path under /api shows that the absolute URL
        // bypassed it.
        await Api.PostJsonAsync(_server.Root + "api/characters.php?action=create", new { });

        Assert.Equal("/api/characters.php?action=create", _server.PathAndQuery);
    }

    [Fact]
    public async Task PostSendsThePayloadAsJsonWithItsPropertyNames()
    {
        Api.Base = _server.Root + "api";

        await Api.PostJsonAsync("users.php?action=register", new { benutzername = "anna", passwort = "geheim", user_id = 7 });

        Assert.Equal("POST", _server.Method);
        Assert.StartsWith("application/json", _server.ContentType);
        // Names keep their declared case and order, and the number stays unquoted.
        Assert.Equal("{\"benutzername\":\"anna\",\"passwort\":\"geheim\",\"user_id\":7}", _server.Body);
    }

    [Fact]
    public async Task ReplyBodyComesBackAlsoOnAnErrorStatus()
    {
        Api.Base = _server.Root + "api";
        // A 401 must not make the call throw; its body comes back as it would for a 200.
        _server.Status = 401;
        _server.Reply = "{\"ok\":false,\"error\":\"Passwort falsch\"}";

        Assert.Equal(_server.Reply, await Api.PostJsonAsync("users.php?action=login", new { }));
    }
}
