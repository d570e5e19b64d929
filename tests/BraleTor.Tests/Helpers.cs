using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using BraleTor;
using Xunit;
using Environment = BraleTor.Environment;

namespace BraleTor.Tests;

static class H {
    public static readonly string Credential = Secrets.NewBookingToken();
    static readonly Lazy<string> url = new(() => { var app = StandIn.Build(["--urls", "http://127.0.0.1:0", "--Credential", Credential, "--Logging:LogLevel:Default", "Warning"]); app.StartAsync().GetAwaiter().GetResult(); return app.Urls.First(); });
    public static string Url => url.Value;
    public static string Id() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
    public static WorkspaceClient Workspace(ClientOptions options = null, string credential = null) => new(Id(), Environment.Test, credential ?? Credential, options ?? new ClientOptions(Url));
    public static string At(DateTime t) => t.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
    /// <summary>2030-01-07 is a Monday.</summary>
    public static readonly DateTime Monday = new(2030, 1, 7, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>A resource open on every weekday from start to end, and an offering on it.</summary>
    public static async Task<Offering> Catalog(WorkspaceClient w, string zone = "UTC", long capacity = 1, long minutes = 60, string start = "09:00", string end = "12:00") {
        var r = await w.CreateResourceAsync(new ResourceInput("Room", zone, capacity));
        await w.ReplaceHoursAsync(r.Id, new Hours(Enumerable.Range(0, 7).Select(d => new HoursWindow(d, start, end)).ToList()));
        return await w.CreateOfferingAsync(new OfferingInput("Session", r.Id, minutes));
    }
    public static Task<Booking> Book(WorkspaceClient w, Offering o, DateTime start, string customerId = null) => w.BookAsync(new BookingInput(o.Id, At(start), customerId), Secrets.NewIdempotencyKey());
    public static async Task<string> Code(Func<Task> call) => (await Assert.ThrowsAsync<BraleTorException>(call)).Code;
    public static string Code(Action call) => Assert.Throws<BraleTorException>(call).Code;

    /// <summary>A loopback HTTP peer that answers one request with the given status line and headers, and body.</summary>
    public static async Task<BraleTorException> Peer(string head, string body, Func<ClientOptions, Task> call, int maxResponseBytes = 1_048_576) {
        var listener = new TcpListener(IPAddress.Loopback, 0); listener.Start();
        var serve = Task.Run(async () => {
            using var socket = await listener.AcceptTcpClientAsync(); var stream = socket.GetStream(); var seen = new List<byte>(); var buffer = new byte[4096];
            while (true) {
                var text = Encoding.ASCII.GetString(seen.ToArray()); var split = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split >= 0) { var length = text.Split("\r\n").FirstOrDefault(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))?[15..].Trim(); if (seen.Count >= split + 4 + int.Parse(length ?? "0")) break; }
                var n = await stream.ReadAsync(buffer); if (n == 0) break; seen.AddRange(buffer[..n]);
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            try { await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {head}\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n").Concat(bytes).ToArray()); } catch (IOException) { }
        });
        try { return await Assert.ThrowsAsync<BraleTorException>(() => call(new ClientOptions($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}", null, maxResponseBytes))); }
        finally { await serve; listener.Stop(); }
    }
}
