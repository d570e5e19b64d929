/*
 * Wraps a scheduling HTTP API in a client base that either speaks for one public booking page or
 * for one workspace and environment with a bearer credential. ClientOptions checks the base URL
 * and limits first. Derived clients then call CallAsync for direct requests, or Prepare and later
 * ExecuteAsync for idempotent requests that can be stored and replayed. Both paths end in
 * SendAsync, which checks the response's status, headers, size and schema, maps errors to
 * BraleTorException and deserializes the JSON into one of the model classes at the end.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace BraleTor;

/// <summary>
/// The single error type of the client. Kind is "input", "transport", "protocol" or "api" in this
/// file. Uncertain is set on non-GET calls that failed after the request was handed to HttpClient,
/// or that got a 5xx or unrecognised API error code.
/// </summary>
public sealed class BraleTorException : Exception {
    public string Kind { get; }
    public string Code { get; }
    public int? Status { get; }
    public bool Uncertain { get; }
    internal BraleTorException(string kind, string code, int? status = null, bool uncertain = false) : base("BraleTor " + kind + ": " + code) { Kind = kind; Code = code; Status = status; Uncertain = uncertain; }
    internal static BraleTorException Input(string code) => new("input", code);
    /// <summary>
    /// Builds a new dictionary on each read, so callers cannot change the exception through it.
    /// </summary>
    public IReadOnlyDictionary<string, object?> Diagnostics => new Dictionary<string, object?> { ["kind"] = Kind, ["code"] = Code, ["status"] = Status, ["uncertain"] = Uncertain };
    /// <summary>
    /// Returns only the message, so logging the exception prints no stack trace or inner details.
    /// </summary>
    public override string ToString() => Message;
}

public sealed class ClientOptions {
    public string BaseUrl { get; }
    public TimeSpan Timeout { get; }
    public int MaxResponseBytes { get; }
    public ClientOptions(string baseUrl = "https://api.scheduling.example", TimeSpan? timeout = null, int maxResponseBytes = 1_048_576) {
        if (baseUrl is null || baseUrl.Any(c => c <= 32 || c >= 127) || !Uri.TryCreate(baseUrl, UriKind.Absolute, out var u) || u.UserInfo.Length != 0 || u.Query.Length != 0 || u.Fragment.Length != 0 || u.AbsolutePath != "/" || u.Port < 1 || (u.Scheme != "https" && (u.Scheme != "http" || (u.Host != "localhost" && u.Host != "127.0.0.1" && u.Host != "[::1]" && u.Host != "::1")))) throw BraleTorException.Input("invalid_base_url");
        TimeSpan timeoutValue = timeout ?? TimeSpan.FromSeconds(10);
        // The timeout must be at least 1 ms and at most 120 s, and the response cap must be
        // between 1 byte and 8 MiB (8_388_608).
        if (timeoutValue.TotalMilliseconds < 1 || timeoutValue.TotalSeconds > 120 || maxResponseBytes is < 1 or > 8_388_608) throw BraleTorException.Input("invalid_limits");
        BaseUrl = u.GetLeftPart(UriPartial.Authority);
        Timeout = timeoutValue;
        MaxResponseBytes = maxResponseBytes;
    }
    public override string ToString() => "BraleTor.ClientOptions [redacted]";
}

public abstract class ClientCore : IDisposable {
    private readonly ClientOptions options;
    private readonly string root;
    private readonly string scope;
    private readonly string scopeId;
    private readonly bool publicClient;
    private readonly Dictionary<string, string> headers;
    /// <summary>
    /// Error codes passed through to callers as they are; any other server code is reported as
    /// "api_error" and, on a mutation, marks the failure uncertain.
    /// </summary>
    private static readonly HashSet<string> SafeCodes = new("booking_page_paused booking_access_in_use contact_changed validation_failed synthetic_email_required unauthorized forbidden scope_denied not_found invalid_input invalid_query invalid_cursor invalid_limit quota_exceeded unavailable credential_invalid capability_denied customer_archived idempotency_conflict capacity_conflict capacity_exceeded version_conflict catalog_in_use catalog_archived event_cursor_expired invalid_id invalid_range identity_unavailable recovery_unavailable csrf_invalid recent_auth_required secret_already_revealed idempotency_mismatch membership_changed membership_denied last_credential identity_limit identity_rate_limited membership_conflict request_key_invalid".Split(' '));
    private readonly HttpClient http;
    private bool closed;
    /// <summary>
    /// A public client has no default headers, and its replay scope is the base URL plus ":public:"
    /// plus the page id.
    /// </summary>
    protected ClientCore(string pageId, ClientOptions options) : this(Protocol.Id(pageId), options, true, new(), options.BaseUrl + ":public:" + pageId) { }
    /// <summary>
    /// A workspace client sends the bearer credential on every request. Its scope also holds the
    /// environment and a hash of the credential, so an intent prepared under one credential or
    /// environment is refused by another client.
    /// </summary>
    protected ClientCore(string workspaceId, Environment environment, string credential, ClientOptions options) : this(Protocol.Id(workspaceId), options, false, new Dictionary<string, string> { ["Authorization"] = "Bearer " + Protocol.Token(credential) }, WorkspaceScope(workspaceId, environment, credential, options)) { }
    private static string WorkspaceScope(string id, Environment environment, string credential, ClientOptions options) {
        if (!Enum.IsDefined(environment)) throw BraleTorException.Input("invalid_environment");
        return options.BaseUrl + ":" + Protocol.Id(id) + ":" + environment.ToString().ToLowerInvariant() + ":" + Protocol.Hash(Protocol.Token(credential));
    }
    /// <summary>
    /// Caps in-flight calls at 32; SendAsync takes a slot without waiting and fails with
    /// client_busy when none is free.
    /// </summary>
    private readonly SemaphoreSlim active = new(32, 32);
    private ClientCore(string id, ClientOptions options, bool isPublic, Dictionary<string, string> headers, string scope) {
        this.options = options; scopeId = id; this.scope = scope; publicClient = isPublic; this.headers = headers;
        // Every request URL is BaseUrl + this root + the operation path that Path leaves after
        // stripping the same prefix.
        root = (isPublic ? "/v1/public/pages/" : "/v1/workspaces/") + id;
        // Turns off redirects, cookies, proxy and decompression, so a 3xx or encoded body reaches
        // the checks in SendAsync instead of being followed or unpacked. Pooled connections are
        // replaced every two minutes.
        var handler = new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false, UseProxy = false, AutomaticDecompression = DecompressionMethods.None, Credentials = null, PreAuthenticate = false, MaxConnectionsPerServer = 4, MaxResponseHeadersLength = 32, ConnectTimeout = options.Timeout, PooledConnectionLifetime = TimeSpan.FromMinutes(2) };
        // HttpClient's own timeout is disabled because each call enforces options.Timeout through
        // a linked cancellation source.
        http = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan, DefaultRequestVersion = HttpVersion.Version11, DefaultVersionPolicy = HttpVersionPolicy.RequestVersionExact };
    }
    /// <summary>
    /// Sets closed before disposing, so later SendAsync calls fail with client_closed rather than
    /// on the disposed HttpClient.
    /// </summary>
    public void Dispose() { closed = true; http.Dispose(); GC.SuppressFinalize(this); }
    public override string ToString() => "BraleTor client [credentials redacted]";
    /// <summary>
    /// Takes alternating name/value arguments and drops pairs whose value is null. For example,
    /// Query("limit", 50, "after", null) yields only limit = "50", formatted with the invariant
    /// culture.
    /// </summary>
    protected static Dictionary<string, string> Query(params object?[] pairs) { var q = new Dictionary<string, string>(); for (int i = 0; i < pairs.Length; i += 2) if (pairs[i + 1] is not null) q[(string)pairs[i]!] = Convert.ToString(pairs[i + 1], CultureInfo.InvariantCulture)!; return q; }
    /// <summary>
    /// Builds the per-call headers for public booking operations: a "Booking" authorization and,
    /// when given, the contact token header.
    /// </summary>
    protected static Dictionary<string, string> Access(string bookingToken, string? contactToken) { var h = new Dictionary<string, string> { ["Authorization"] = "Booking " + Protocol.Token(bookingToken) }; if (contactToken is not null) h["X-BraleTor-Contact-Token"] = Protocol.Token(contactToken); return h; }
    /// <summary>
    /// Resolves an operation's path relative to root. The route must match the client's public or
    /// workspace side. With route "/v1/workspaces/{workspaceId}/customers/{customerId}" and one id,
    /// the prefix is removed, giving "/customers/{customerId}", then the placeholder is filled,
    /// giving "/customers/&lt;id&gt;".
    /// </summary>
    private string Path(string op, string[] ids) {
        var route = Protocol.Route(op);
        if (route.GetProperty("public").GetBoolean() != publicClient) throw BraleTorException.Input("invalid_operation");
        var p = Protocol.Str(route, "path").Replace(publicClient ? "/v1/public/pages/{pageId}" : "/v1/workspaces/{workspaceId}", "", StringComparison.Ordinal);
        // Fills placeholders left to right, one id each. Surplus ids change nothing, but each one
        // still passes through Protocol.Id.
        foreach (var id in ids) p = new Regex("\\{[^}]+\\}").Replace(p, Protocol.Id(id), 1);
        // A brace left over means fewer ids than placeholders.
        if (p.Contains('{')) throw BraleTorException.Input("invalid_id");
        return p;
    }
    /// <summary>
    /// Builds a RequestIntent without sending anything; only routes flagged idempotent qualify. The
    /// timestamp is UTC with milliseconds and is checked for age by ExecuteAsync.
    /// </summary>
    protected RequestIntent Prepare(string op, string[] ids, object? body, string key, Dictionary<string, string>? extra) {
        var route = Protocol.Route(op);
        if (!route.GetProperty("idempotent").GetBoolean()) throw BraleTorException.Input("unsafe_replay");
        return new RequestIntent(op, Path(op, ids), Protocol.Body(body, route.GetProperty("request")), Protocol.Key(key), scope, extra, DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture));
    }
    /// <summary>
    /// Rechecks a possibly stored intent from scratch before sending, because its fields may have
    /// been changed since Prepare produced them.
    /// </summary>
    protected Task<T> ExecuteAsync<T>(RequestIntent intent, CancellationToken cancellationToken) {
        if (intent is null || intent.Scope != scope) throw BraleTorException.Input("intent_scope_mismatch");
        var route = Protocol.Route(intent.Operation);
        if (!route.GetProperty("idempotent").GetBoolean() || route.GetProperty("public").GetBoolean() != publicClient) throw BraleTorException.Input("unsafe_replay");
        // Age in seconds. An intent made one hour ago gives about 3600 and passes; one day (86 400
        // s) or more is expired, and a negative age means a timestamp in the future.
        decimal age = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000m - Protocol.Instant(intent.CreatedAt);
        if (age >= 86_400m) throw BraleTorException.Input("intent_expired");
        if (age < 0) throw BraleTorException.Input("invalid_intent_timestamp");
        // Pulls the 32-hex-digit ids back out of the stored path and rebuilds it. Any difference,
        // such as a changed route segment, rejects the intent.
        var ids = Regex.Matches(intent.Path, "[0-9a-f]{32}").Select(m => m.Value).ToArray();
        if (Path(intent.Operation, ids) != intent.Path) throw BraleTorException.Input("invalid_intent");
        // The stored body is parsed and checked against the route's request schema again; the
        // original bytes, not a re-serialization, are what gets sent.
        var body = intent.Body; var parsed = Protocol.Parse(body);
        if (!Protocol.Valid(parsed, route.GetProperty("request"), 0)) throw BraleTorException.Input("invalid_intent");
        Protocol.Body(parsed, route.GetProperty("request"));
        Protocol.Key(intent.Key);
        var allowed = new Dictionary<string, string>();
        // Public intents must carry a "Booking" authorization. Only bookPublic takes, and
        // requires, the contact token; for every other operation the token is left out of the
        // allowed set.
        if (publicClient) {
            var authorization = intent.Headers.GetValueOrDefault("Authorization", "");
            if (!authorization.StartsWith("Booking ", StringComparison.Ordinal)) throw BraleTorException.Input("invalid_intent");
            allowed = Access(authorization.Substring(8), intent.Operation == "bookPublic" ? intent.Headers.GetValueOrDefault("X-BraleTor-Contact-Token") : null);
            if (intent.Operation == "bookPublic" && !allowed.ContainsKey("X-BraleTor-Contact-Token")) throw BraleTorException.Input("invalid_intent");
        }
        // The headers must match the allowed set exactly in count and value, so a workspace intent
        // must carry no headers at all, since its credential comes from the client.
        if (intent.Headers.Count != allowed.Count || allowed.Any(p => intent.Headers.GetValueOrDefault(p.Key) != p.Value)) throw BraleTorException.Input("invalid_intent");
        // Replays never carry a query string.
        return SendAsync<T>(intent.Operation, intent.Path, new(), body, intent.Key, new Dictionary<string, string>(intent.Headers), cancellationToken);
    }
    /// <summary>
    /// The direct path: the query is checked against the route, the body is serialized, and the
    /// request is sent without the intent checks.
    /// </summary>
    protected Task<T> CallAsync<T>(string op, string[] ids, object? body, Dictionary<string, string> q, string? key, Dictionary<string, string>? extra, CancellationToken cancellationToken) {
        var route = Protocol.Route(op); Protocol.Query(route, q);
        return SendAsync<T>(op, Path(op, ids), q, Protocol.Body(body, route.GetProperty("request")), key, extra, cancellationToken);
    }
    private async Task<T> SendAsync<T>(string op, string path, Dictionary<string, string> q, byte[]? body, string? key, Dictionary<string, string>? extra, CancellationToken cancellationToken) {
        if (closed) throw BraleTorException.Input("client_closed");
        if (cancellationToken.IsCancellationRequested) throw new BraleTorException("transport", "cancelled");
        // Taken before the try block, so finally releases a slot only when one was taken; a failed
        // Wait(0) returns immediately.
        if (!active.Wait(0)) throw new BraleTorException("transport", "client_busy");
        // Any method other than GET counts as a mutation. admitted stays false until the request
        // is fully built, so failures before sending are never marked uncertain.
        var route = Protocol.Route(op); bool mutation = Protocol.Str(route, "method") != "GET"; bool admitted = false;
        using var budget = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        budget.CancelAfter(options.Timeout);
        try {
            // Both names and values are percent-escaped; an empty query adds no "?".
            string qs = q.Count == 0 ? "" : "?" + string.Join("&", q.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            using var req = new HttpRequestMessage(new HttpMethod(Protocol.Str(route, "method")), options.BaseUrl + root + path + qs) { Version = HttpVersion.Version11, VersionPolicy = HttpVersionPolicy.RequestVersionExact };
            req.Headers.Accept.ParseAdd("application/json");
            req.Headers.AcceptEncoding.ParseAdd("identity");
            req.Headers.CacheControl = new CacheControlHeaderValue { NoStore = true };
            req.Headers.UserAgent.ParseAdd("braletor-dotnet/0.1.1");
            // Client-wide headers go first, then per-call ones. Header collections reject
            // duplicate non-multi-value names, so a per-call header cannot silently replace a
            // default one.
            foreach (var h in headers) req.Headers.Add(h.Key, h.Value);
            foreach (var h in extra!) req.Headers.Add(h.Key, h.Value);
            if (key is not null) req.Headers.Add("Idempotency-Key", Protocol.Key(key));
            if (body is not null) req.Content = new OneShotContent(body);
            admitted = true;
            // ResponseHeadersRead lets the status, content type and length be checked before any
            // body bytes are buffered.
            using var response = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, budget.Token).ConfigureAwait(false);
            int status = (int)response.StatusCode;
            string media = response.Content.Headers.ContentType?.MediaType ?? "";
            // Redirects are errors because auto-redirect is off. Success bodies must be
            // application/json, error bodies may also be application/problem+json, and only
            // identity encoding is accepted.
            if (status is >= 300 and < 400 || (media != "application/json" && media != "application/problem+json") || (status is >= 200 and < 300 && media != "application/json") || response.Content.Headers.ContentEncoding.Any(x => x != "identity"))
                throw new BraleTorException("protocol", "invalid_response", status, mutation);
            var length = response.Content.Headers.ContentLength;
            // A declared Content-Length over the cap fails before reading.
            if (length > options.MaxResponseBytes) throw new BraleTorException("protocol", "response_too_large", status, mutation);
            await using var stream = await response.Content.ReadAsStreamAsync(budget.Token).ConfigureAwait(false);
            using var buffer = new MemoryStream();
            var chunk = new byte[8192];
            int n;
            // Each read asks for at most one byte more than the remaining allowance. With a cap of
            // 10 000 and 8192 bytes buffered, it requests 1809, so one extra byte is enough to
            // trip the check below without buffering a whole chunk.
            while ((n = await stream.ReadAsync(chunk.AsMemory(0, Math.Min(chunk.Length, options.MaxResponseBytes + 1 - (int)buffer.Length)), budget.Token).ConfigureAwait(false)) > 0) {
                buffer.Write(chunk, 0, n);
                if (buffer.Length > options.MaxResponseBytes) throw new BraleTorException("protocol", "response_too_large", status, mutation);
            }
            // A body shorter or longer than its declared Content-Length is rejected.
            if (length is not null && buffer.Length != length) throw new BraleTorException("protocol", "incomplete_response", status, mutation);
            budget.Token.ThrowIfCancellationRequested();
            var element = Protocol.Parse(buffer.ToArray());
            // Non-2xx bodies must have one of two error shapes or the failure becomes
            // invalid_error.
            if (status is < 200 or >= 300) {
                string? code = null;
                // Shape one: an object with "error" holding string "code" and "message".
                if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("error", out var err) && err.ValueKind == JsonValueKind.Object && err.TryGetProperty("code", out var c) && c.ValueKind == JsonValueKind.String && err.TryGetProperty("message", out var m) && m.ValueKind == JsonValueKind.String) code = c.GetString();
                else if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("type", out var tp) && tp.ValueKind == JsonValueKind.String && tp.GetString() == "urn:braletor:problem" && element.TryGetProperty("status", out var st) && st.TryGetInt32(out var sti) && sti == status && element.TryGetProperty("code", out var cp) && cp.ValueKind == JsonValueKind.String) code = cp.GetString();
                // Shape two: a problem object whose type is the BraleTor URN and whose "status"
                // equals the HTTP status; a 404 claiming status 400 is not accepted.
                if (code is null) throw new BraleTorException("protocol", "invalid_error", status, mutation);
                // For a POST, a 409 version_conflict is certain, while a 503 unavailable or any
                // unrecognised code is uncertain.
                throw new BraleTorException("api", SafeCodes.Contains(code) ? code : "api_error", status, mutation && (status >= 500 || !SafeCodes.Contains(code)));
            }
            // Public pages and the customers, usage and maintenance paths must answer with
            // Cache-Control exactly "no-store".
            bool noStore = response.Headers.CacheControl?.ToString() == "no-store";
            if (status != route.GetProperty("status").GetInt32() || !Protocol.Valid(element, route.GetProperty("response"), 0) || ((publicClient || path.StartsWith("/customers", StringComparison.Ordinal) || path.StartsWith("/usage", StringComparison.Ordinal) || path.StartsWith("/maintenance", StringComparison.Ordinal)) && !noStore))
                throw new BraleTorException("protocol", "invalid_response", status, mutation);
            // Checks the response against the request's ids, query and body before it is returned.
            Protocol.Relations(op, path, q, body, element, scopeId);
            // A JSON null deserializes to null and is treated as an invalid response.
            var value = element.Deserialize<T>(Protocol.Json); budget.Token.ThrowIfCancellationRequested(); return value ?? throw new BraleTorException("protocol", "invalid_response", status, mutation);
        } catch (BraleTorException e) { throw new BraleTorException(e.Kind, e.Code, e.Status, e.Uncertain || (mutation && admitted && e.Kind == "protocol")); } catch (OperationCanceledException) { throw new BraleTorException("transport", cancellationToken.IsCancellationRequested ? "cancelled" : "timeout", null, mutation && admitted); } catch (HttpRequestException) { throw new BraleTorException("transport", "request_failed", null, mutation && admitted); } catch { throw new BraleTorException("protocol", "invalid_response", null, mutation && admitted); } finally { active.Release(); }
    }
    /// <summary>
    /// Request content that writes its bytes at most once; a second serialization attempt, such as
    /// a resend on another connection, throws IOException instead of sending the body twice.
    /// </summary>
    private sealed class OneShotContent : HttpContent {
        private readonly byte[] body; private int used;
        public OneShotContent(byte[] body) { this.body = body; Headers.ContentType = new MediaTypeHeaderValue("application/json"); }
        /// <summary>
        /// The length is always known, so requests carry Content-Length rather than chunked
        /// encoding.
        /// </summary>
        protected override bool TryComputeLength(out long length) { length = body.Length; return true; }
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context, CancellationToken token) { return Interlocked.Exchange(ref used, 1) != 0 ? throw new IOException("BraleTor request already sent") : stream.WriteAsync(body, token).AsTask(); }
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context) => SerializeToStreamAsync(stream, context, CancellationToken.None);
    }
}

/// <summary>
/// Response and input models are immutable and bound through their JSON constructors. Each ToString
/// is redacted so that logging never prints field values.
/// </summary>
public sealed class BookingPageSettings { [System.Text.Json.Serialization.JsonPropertyName("pageId")] public string PageId { get; } [System.Text.Json.Serialization.JsonPropertyName("title")] public string Title { get; } [System.Text.Json.Serialization.JsonPropertyName("enabled")] public bool Enabled { get; } [System.Text.Json.Serialization.JsonPropertyName("needsRepublish")] public bool NeedsRepublish { get; } [System.Text.Json.Serialization.JsonConstructor] public BookingPageSettings(string pageId, string title, bool enabled, bool needsRepublish) { PageId = pageId; Title = title; Enabled = enabled; NeedsRepublish = needsRepublish; } public override string ToString() => "BraleTor.BookingPageSettings [redacted]";  }
public sealed class BookingPageInput { [System.Text.Json.Serialization.JsonPropertyName("title")] public string Title { get; } [System.Text.Json.Serialization.JsonPropertyName("enabled")] public bool Enabled { get; } [System.Text.Json.Serialization.JsonConstructor] public BookingPageInput(string title, bool enabled) { Title = title; Enabled = enabled; } public override string ToString() => "BraleTor.BookingPageInput [redacted]";  }
/// <summary>
/// Erased is optional and stays null when the response has no "erased" field.
/// </summary>
public sealed class Customer { [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; } [System.Text.Json.Serialization.JsonPropertyName("displayName")] public string DisplayName { get; } [System.Text.Json.Serialization.JsonPropertyName("email")] public string? Email { get; } [System.Text.Json.Serialization.JsonPropertyName("phone")] public string? Phone { get; } [System.Text.Json.Serialization.JsonPropertyName("archived")] public bool Archived { get; } [System.Text.Json.Serialization.JsonPropertyName("erased")] public bool? Erased { get; } [System.Text.Json.Serialization.JsonConstructor] public Customer(string id, string displayName, string? email, string? phone, bool archived, bool? erased = null) { Id = id; DisplayName = displayName; Email = email; Phone = phone; Archived = archived; Erased = erased; } public override string ToString() => "BraleTor.Customer [redacted]";  }
public sealed class CustomerInput { [System.Text.Json.Serialization.JsonPropertyName("displayName")] public string DisplayName { get; } [System.Text.Json.Serialization.JsonPropertyName("email")] public string? Email { get; } [System.Text.Json.Serialization.JsonPropertyName("phone")] public string? Phone { get; } [System.Text.Json.Serialization.JsonConstructor] public CustomerInput(string displayName, string? email = null, string? phone = null) { DisplayName = displayName; Email = email; Phone = phone; } public override string ToString() => "BraleTor.CustomerInput [redacted]";  }
/// <summary>
/// Copies the slot list into a read-only array so later changes to the source list do not show
/// through; a missing list fails with invalid_input.
/// </summary>
public sealed class Availability { [System.Text.Json.Serialization.JsonPropertyName("slots")] public IReadOnlyList<Slot> Slots { get; } [System.Text.Json.Serialization.JsonConstructor] public Availability(IReadOnlyList<Slot> slots) { Slots = Array.AsReadOnly((slots ?? throw BraleTorException.Input("invalid_input")).ToArray()); } public override string ToString() => "BraleTor.Availability [redacted]";  }
public sealed class Booking { [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; } [System.Text.Json.Serialization.JsonPropertyName("offeringId")] public string OfferingId { get; } [System.Text.Json.Serialization.JsonPropertyName("resourceId")] public string ResourceId { get; } [System.Text.Json.Serialization.JsonPropertyName("start")] public string Start { get; } [System.Text.Json.Serialization.JsonPropertyName("end")] public string End { get; } [System.Text.Json.Serialization.JsonPropertyName("status")] public string Status { get; } [System.Text.Json.Serialization.JsonPropertyName("customerId")] public string? CustomerId { get; } [System.Text.Json.Serialization.JsonConstructor] public Booking(string id, string offeringId, string resourceId, string start, string end, string status, string? customerId = null) { Id = id; OfferingId = offeringId; ResourceId = resourceId; Start = start; End = end; Status = status; CustomerId = customerId; } public override string ToString() => "BraleTor.Booking [redacted]";  }
public sealed class BookingInput { [System.Text.Json.Serialization.JsonPropertyName("offeringId")] public string OfferingId { get; } [System.Text.Json.Serialization.JsonPropertyName("start")] public string Start { get; } [System.Text.Json.Serialization.JsonPropertyName("customerId")] public string? CustomerId { get; } [System.Text.Json.Serialization.JsonConstructor] public BookingInput(string offeringId, string start, string? customerId = null) { OfferingId = offeringId; Start = start; CustomerId = customerId; } public override string ToString() => "BraleTor.BookingInput [redacted]";  }
/// <summary>
/// NextAfter is null when there is no further page; the items are copied the same way as in
/// Availability.
/// </summary>
public sealed class BookingPage { [System.Text.Json.Serialization.JsonPropertyName("items")] public IReadOnlyList<Booking> Items { get; } [System.Text.Json.Serialization.JsonPropertyName("nextAfter")] public string? NextAfter { get; } [System.Text.Json.Serialization.JsonConstructor] public BookingPage(IReadOnlyList<Booking> items, string? nextAfter) { Items = Array.AsReadOnly((items ?? throw BraleTorException.Input("invalid_input")).ToArray()); NextAfter = nextAfter; } public override string ToString() => "BraleTor.BookingPage [redacted]";  }
public sealed class CustomerPage { [System.Text.Json.Serialization.JsonPropertyName("items")] public IReadOnlyList<Customer> Items { get; } [System.Text.Json.Serialization.JsonPropertyName("nextAfter")] public string? NextAfter { get; } [System.Text.Json.Serialization.JsonConstructor] public CustomerPage(IReadOnlyList<Customer> items, string? nextAfter) { Items = Array.AsReadOnly((items ?? throw BraleTorException.Input("invalid_input")).ToArray()); NextAfter = nextAfter; } public override string ToString() => "BraleTor.CustomerPage [redacted]";  }
public sealed class CustomerErased { [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; } [System.Text.Json.Serialization.JsonPropertyName("erased")] public bool Erased { get; } [System.Text.Json.Serialization.JsonConstructor] public CustomerErased(string id, bool erased) { Id = id; Erased = erased; } public override string ToString() => "BraleTor.CustomerErased [redacted]";  }
/// <summary>
/// The deserialization target for operations whose success body carries no fields.
/// </summary>
public sealed class Empty { [System.Text.Json.Serialization.JsonConstructor] public Empty() { } public override string ToString() => "BraleTor.Empty [redacted]";  }
