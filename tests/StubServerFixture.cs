using System;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;

/// <summary>
/// The stand-in server on the port the game's network settings name (127.0.0.1:5080), started in
/// this process unless one already listens there; outside hosts are sent to it.
/// </summary>
public sealed class StubServerFixture : IDisposable
{
    public const string Address = "http://127.0.0.1:5080";
    readonly WebApplication _app;

    public StubServerFixture()
    {
        Environment.SetEnvironmentVariable("STUBS_HTTP_SERVER", Address);
        try { using (new TcpClient("127.0.0.1", 5080)) return; }
        catch (SocketException) { }
        _app = StubServer.Program.Build(new[] { "--port", "5080" });
        _app.StartAsync().GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        _app?.StopAsync().GetAwaiter().GetResult();
    }
}
