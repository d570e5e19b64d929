using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using BraleTor;
using Xunit;
using Environment = BraleTor.Environment;

namespace BraleTor.Tests;

public class LocalTests {
    [Fact]
    public void ClientOptionsTakeHttpsAndLoopbackOnly() {
        Assert.Equal("https://api.example.com", new ClientOptions("https://api.example.com").BaseUrl);
        Assert.Equal("http://127.0.0.1:8080", new ClientOptions("http://127.0.0.1:8080").BaseUrl);
        foreach (var url in new[] { "http://api.example.com", "https://api.example.com/v1", "https://api.example.com?x=1" }) Assert.Equal("invalid_base_url", H.Code(() => new ClientOptions(url)));
        Assert.Equal("invalid_limits", H.Code(() => new ClientOptions("https://api.example.com", TimeSpan.FromSeconds(121))));
    }

    [Fact]
    public void SecretsPassTheClientsOwnChecks() {
        for (int i = 0; i < 64; i++) {
            var token = Secrets.NewBookingToken();
            using var page = new PublicBookingClient(H.Id(), new ClientOptions());
            page.PrepareBook(new PublicBookingInput(H.Id(), H.At(H.Monday), new CustomerInput("Ann")), Secrets.NewIdempotencyKey(), token, Secrets.NewContactToken());
            using var workspace = new WorkspaceClient(H.Id(), Environment.Live, token, new ClientOptions());
        }
    }

    static string Sign(string secret, long t, byte[] body) => $"t={t},v1=" + Convert.ToHexStringLower(HMACSHA256.HashData(Convert.FromBase64String(secret.Replace('-', '+').Replace('_', '/') + "="), Encoding.ASCII.GetBytes(t + ".").Concat(body).ToArray()));

    [Fact]
    public void WebhookSignaturesVerifyOnlyWhenIntactAndFresh() {
        var secret = Secrets.NewBookingToken(); var body = Encoding.UTF8.GetBytes("{\"type\":\"booking.created\"}"); var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        Assert.True(Webhooks.Verify(body, Sign(secret, now, body), secret));
        Assert.False(Webhooks.Verify(Encoding.UTF8.GetBytes("{\"type\":\"booking.cancelled\"}"), Sign(secret, now, body), secret));
        Assert.False(Webhooks.Verify(body, Sign(secret, now - 301, body), secret));
        Assert.False(Webhooks.Verify(body, "t=" + now + ",v1=abc", secret));
        Assert.Equal("invalid_webhook_tolerance", H.Code(() => Webhooks.Verify(body, Sign(secret, now, body), secret, null, 3601)));
    }

    static byte[] Edit(byte[] export, Action<JsonObject> change) { var o = JsonNode.Parse(export)!.AsObject(); change(o); return Encoding.UTF8.GetBytes(o.ToJsonString()); }

    [Fact]
    public async Task IntentsRoundTripAndRefuseChangedExports() {
        using var w = H.Workspace(new ClientOptions()); var export = w.PrepareBook(new BookingInput(H.Id(), H.At(H.Monday)), Secrets.NewIdempotencyKey()).ExportPrivate();
        Assert.Equal(export, RequestIntent.ImportPrivate(export).ExportPrivate());
        Assert.Equal("invalid_intent", H.Code(() => RequestIntent.ImportPrivate(Edit(export, o => o["extra"] = "x"))));
        Assert.Equal("invalid_intent", H.Code(() => RequestIntent.ImportPrivate(Edit(export, o => o["version"] = 2))));
        Assert.Equal("intent_expired", await H.Code(() => w.ExecuteAsync(RequestIntent.ImportPrivate(Edit(export, o => o["createdAt"] = H.At(DateTime.UtcNow.AddHours(-25)))))));
        Assert.Equal("invalid_intent_timestamp", await H.Code(() => w.ExecuteAsync(RequestIntent.ImportPrivate(Edit(export, o => o["createdAt"] = H.At(DateTime.UtcNow.AddHours(1)))))));
    }

    [Fact]
    public void PrivateFilesRoundTripAndRefuseUnsafeFiles() {
        var dir = Directory.CreateTempSubdirectory().FullName; var path = Path.Combine(dir, "intent.json"); var token = Secrets.NewBookingToken();
        if (!OperatingSystem.IsLinux() || RuntimeInformation.OSArchitecture != Architecture.X64) { Assert.Equal("intent_persistence_failed", H.Code(() => PrivateFiles.WriteNew(path, [1]))); return; }
        PrivateFiles.WriteNew(path, [1, 2, 3]);
        Assert.Equal(new byte[] { 1, 2, 3 }, PrivateFiles.Read(path));
        PrivateFiles.WriteNew(Path.Combine(dir, "credential"), Encoding.UTF8.GetBytes(token + "\n"));
        Assert.Equal(token, PrivateFiles.Credential(Path.Combine(dir, "credential")));
        Assert.Equal("intent_persistence_failed", H.Code(() => PrivateFiles.WriteNew(path, [4])));
        File.WriteAllBytes(Path.Combine(dir, "open"), [1]); File.SetUnixFileMode(Path.Combine(dir, "open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.OtherRead);
        Assert.Equal("invalid_private_file", H.Code(() => PrivateFiles.Read(Path.Combine(dir, "open"))));
        File.WriteAllBytes(Path.Combine(dir, "empty"), []); File.SetUnixFileMode(Path.Combine(dir, "empty"), UnixFileMode.UserRead | UnixFileMode.UserWrite);
        Assert.Equal("invalid_private_file", H.Code(() => PrivateFiles.Read(Path.Combine(dir, "empty"))));
    }

    const string Json = "Content-Type: application/json";
    static Func<ClientOptions, Task> Usage => o => H.Workspace(o).GetUsageAsync();
    static Func<ClientOptions, Task> Create => o => H.Workspace(o).CreateResourceAsync(new ResourceInput("Room", "UTC", 1));

    [Fact]
    public async Task ServerErrorsReachTheCallerOnlyWhenListed() {
        Assert.Equal("not_found", (await H.Peer("404 Not Found\r\n" + Json, "{\"error\":{\"code\":\"not_found\",\"message\":\"x\"}}", Usage)).Code);
        Assert.Equal("api_error", (await H.Peer("400 Bad Request\r\n" + Json, "{\"error\":{\"code\":\"secret_detail\",\"message\":\"x\"}}", Usage)).Code);
    }

    [Fact]
    public async Task FailedWritesAreUncertainOnlyOn5xx() {
        var e = await H.Peer("503 Unavailable\r\n" + Json, "{\"error\":{\"code\":\"unavailable\",\"message\":\"x\"}}", Create);
        Assert.True(e.Uncertain); Assert.Equal(503, e.Status);
        Assert.False((await H.Peer("409 Conflict\r\n" + Json, "{\"error\":{\"code\":\"catalog_archived\",\"message\":\"x\"}}", Create)).Uncertain);
    }

    [Fact]
    public async Task MalformedAnswersAreRefused() {
        var page = H.Id();
        Assert.Equal("invalid_response", (await H.Peer("200 OK\r\nContent-Type: text/plain", "{}", Usage)).Code);
        Assert.Equal("invalid_response", (await H.Peer("200 OK\r\n" + Json, $"{{\"id\":\"{page}\",\"title\":\"t\",\"environment\":\"test\"}}", o => new PublicBookingClient(page, o).GetPageAsync())).Code);
        Assert.Equal("invalid_response", (await H.Peer("201 Created\r\n" + Json, $"{{\"id\":\"{H.Id()}\",\"name\":\"Room\"}}", Create)).Code);
        Assert.Equal("response_too_large", (await H.Peer("200 OK\r\n" + Json, "{\"pad\":\"" + new string('x', 100) + "\"}", Usage, 64)).Code);
        Assert.Equal("invalid_json", (await H.Peer("200 OK\r\n" + Json, "{\"asOf\":1,\"asOf\":2}", Usage)).Code);
    }
}
