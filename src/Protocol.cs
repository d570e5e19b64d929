/*
 * Validates traffic against a JSON contract embedded in the assembly, checking requests before
 * they are sent and responses after they arrive. Route looks up an operation in the contract.
 * Query and Body check a request's query string and serialized body against that route's schemas:
 * Valid interprets a subset of JSON Schema, and Semantic adds rules a schema cannot express. Parse
 * turns raw bytes into an element with no duplicate keys, and Relations then cross-checks a
 * response against the request, path and query it answered. Bad input raises
 * BraleTorException.Input codes, while an inconsistent response raises a protocol error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Text.Unicode;

namespace BraleTor;

internal static class Protocol {
  /// <summary>
  /// Shared serializer settings: null members are omitted when writing, nesting is capped at 24
  /// levels, and property names must match case exactly.
  /// </summary>
  internal static readonly JsonSerializerOptions Json = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, MaxDepth = 24, PropertyNameCaseInsensitive = false };
  internal static readonly JsonElement Contract;
  /// <summary>
  /// Runs once per process, before any member is used. A missing resource fails type
  /// initialization, so every later call fails too. The root is cloned because the clone stays
  /// valid after the document is disposed.
  /// </summary>
  static Protocol() { using var stream = typeof(Protocol).Assembly.GetManifestResourceStream("BraleTor.contract.json") ?? throw new InvalidOperationException("BraleTor contract unavailable"); using var document = JsonDocument.Parse(stream); Contract = document.RootElement.Clone(); }
  internal static JsonElement Route(string operation) => Contract.GetProperty("routes").TryGetProperty(operation, out var route) ? route : throw BraleTorException.Input("invalid_operation");
  internal static string Id(string value) => value != null && Regex.IsMatch(value, @"\A[0-9a-f]{32}\z") ? value : throw BraleTorException.Input("invalid_id");
  /// <summary>
  /// Accepts exactly 43 URL-safe base64 characters, and the last one must come from a restricted
  /// set; Valid applies the same pattern to any signingSecret property.
  /// </summary>
  internal static string Token(string value) => value != null && Regex.IsMatch(value, @"\A[A-Za-z0-9_-]{42}[AEIMQUYcgkosw048]\z") ? value : throw BraleTorException.Input("invalid_credential");
  /// <summary>
  /// Only printable ASCII in the range \x20 to \x7e passes, so the Trim comparison rejects only
  /// leading or trailing spaces.
  /// </summary>
  internal static string Key(string value) => value != null && Regex.IsMatch(value, @"\A[\x20-\x7e]{16,128}\z") && value.Trim() == value ? value : throw BraleTorException.Input("invalid_idempotency_key");
  /// <summary>
  /// Always yields 64 lowercase hex characters, the SHA-256 digest of the UTF-8 bytes.
  /// </summary>
  internal static string Hash(string value) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
  /// <summary>
  /// Converts a strict UTC timestamp to Unix seconds as a decimal that keeps up to nine fractional
  /// digits.
  /// </summary>
  internal static decimal Instant(string value) {
    if (value == null || !Regex.IsMatch(value, @"\A[0-9]{4}-[0-9]{2}-[0-9]{2}T[0-9]{2}:[0-9]{2}:[0-9]{2}(?:\.[0-9]{1,9})?Z\z")) throw BraleTorException.Input("invalid_timestamp");
    // The first 19 characters are parsed without the fraction, which lets TryParseExact reject
    // impossible calendar values that the regex lets through, such as month 13.
    if (!DateTimeOffset.TryParseExact(value[..19] + "Z", "yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var moment)) throw BraleTorException.Input("invalid_timestamp");
    // Length 20 means nothing sits between the seconds and the Z. Otherwise ".250" becomes
    // "0.250", which is 0.25 seconds added to the whole seconds.
    decimal fraction = value.Length == 20 ? 0 : decimal.Parse("0" + value[19..^1], System.Globalization.CultureInfo.InvariantCulture);
    return moment.ToUnixTimeSeconds() + fraction;
  }
  private static bool TryInstant(string value) { try { Instant(value); return true; } catch { return false; } }
  /// <summary>
  /// Length is counted in runes, so a surrogate pair counts as one. Any UTF-16 unit that is a
  /// control character rejects the value.
  /// </summary>
  internal static bool Text(string value, int max) => value != null && !string.IsNullOrWhiteSpace(value) && value.EnumerateRunes().Count() <= max && !value.Any(char.IsControl);
  /// <summary>
  /// Every failure, including a duplicate key or excess depth, becomes the same protocol
  /// invalid_json error.
  /// </summary>
  internal static JsonElement Parse(byte[] raw) { try { using var document = JsonDocument.Parse(raw, new JsonDocumentOptions { MaxDepth = 24 }); CheckUnique(document.RootElement); return document.RootElement.Clone(); } catch { throw new BraleTorException("protocol", "invalid_json"); } }
  /// <summary>
  /// JsonDocument accepts repeated property names, so this walks every object at every depth and
  /// throws on the first repeat.
  /// </summary>
  private static void CheckUnique(JsonElement v) { if (v.ValueKind == JsonValueKind.Object) { var names = new HashSet<string>(); foreach (var p in v.EnumerateObject()) { if (!names.Add(p.Name)) throw new JsonException(); CheckUnique(p.Value); } } else if (v.ValueKind == JsonValueKind.Array) foreach (var item in v.EnumerateArray()) CheckUnique(item); }
  /// <summary>
  /// Returns false instead of throwing. A depth above 20 stops $ref cycles and deeply nested
  /// schemas.
  /// </summary>
  internal static bool Valid(JsonElement v, JsonElement s, int depth = 0) {
    if (depth > 20 || s.ValueKind != JsonValueKind.Object) return false;
    // A $ref is resolved only by its last path segment, looked up in the contract's schemas map.
    // Sibling keywords in that schema are then ignored.
    if (s.TryGetProperty("$ref", out var r)) return Valid(v, Contract.GetProperty("schemas").GetProperty(r.GetString().Split('/')[^1]), depth + 1);
    if (s.TryGetProperty("allOf", out var all) && !all.EnumerateArray().All(x => Valid(v, x, depth + 1))) return false;
    if (s.TryGetProperty("anyOf", out var any) && !any.EnumerateArray().Any(x => Valid(v, x, depth + 1))) return false;
    if (s.TryGetProperty("oneOf", out var one) && one.EnumerateArray().Count(x => Valid(v, x, depth + 1)) != 1) return false;
    if (s.TryGetProperty("const", out var c) && !Equal(v, c)) return false;
    if (s.TryGetProperty("enum", out var e) && !e.EnumerateArray().Any(x => Equal(v, x))) return false;
    if (s.TryGetProperty("type", out var t) && !(t.ValueKind == JsonValueKind.String ? Kind(v, t.GetString()) : t.EnumerateArray().Any(x => Kind(v, x.GetString())))) return false;
    if (v.ValueKind == JsonValueKind.Object) {
      s.TryGetProperty("properties", out var props);
      // For objects: required names must be present, and declared properties are checked against
      // their own schema. Undeclared ones fail only when additionalProperties is false.
      if (s.TryGetProperty("required", out var req) && req.EnumerateArray().Any(n => !v.TryGetProperty(n.GetString(), out _))) return false;
      foreach (var p in v.EnumerateObject()) {
        if (props.ValueKind == JsonValueKind.Object && props.TryGetProperty(p.Name, out var ps)) { if (!Valid(p.Value, ps, depth + 1)) return false; }
        else if (s.TryGetProperty("additionalProperties", out var additional) && additional.ValueKind == JsonValueKind.False) return false;
        // These checks are keyed on property names, not on the schema, so they apply wherever such
        // a name appears.
        if (p.Name == "signingSecret" && (p.Value.ValueKind != JsonValueKind.String || !Regex.IsMatch(p.Value.GetString(), @"\A[A-Za-z0-9_-]{42}[AEIMQUYcgkosw048]\z"))) return false;
        // Any id, any name ending in Id, and nextAfter must be 32 lowercase hex characters when
        // they hold a string. Non-string values such as the numeric nextAfter in event pages skip
        // this check.
        if ((p.Name == "id" || p.Name.EndsWith("Id", StringComparison.Ordinal) || p.Name == "nextAfter") && p.Value.ValueKind == JsonValueKind.String && !Regex.IsMatch(p.Value.GetString(), @"\A[0-9a-f]{32}\z")) return false;
      }
    } else if (v.ValueKind == JsonValueKind.Array) {
      // Default bounds apply when the schema gives none: at most 10000 items.
      var count = v.GetArrayLength(); if (count < Num(s, "minItems", 0) || count > Num(s, "maxItems", 10000) || s.TryGetProperty("items", out var items) && !v.EnumerateArray().All(x => Valid(x, items, depth + 1))) return false;
    } else if (v.ValueKind == JsonValueKind.String) {
      // String length is counted in runes, with a default maximum of 8192. The date-time format is
      // enforced through Instant.
      string str = v.GetString(); int length = str.EnumerateRunes().Count(); if (length < Num(s, "minLength", 0) || length > Num(s, "maxLength", 8192) || s.TryGetProperty("pattern", out var px) && !Regex.IsMatch(str, px.GetString()) || s.TryGetProperty("format", out var f) && f.GetString() == "date-time" && !TryInstant(str)) return false;
    } else if (v.ValueKind == JsonValueKind.Number && (!v.TryGetInt64(out long n) || n < Num(s, "minimum", -9007199254740991L) || n > Num(s, "maximum", 9007199254740991L))) return false;
    return true;
  }
  private static bool Equal(JsonElement a, JsonElement b) => JsonElement.DeepEquals(a, b);
  private static bool Kind(JsonElement v, string kind) => kind switch { "object" => v.ValueKind == JsonValueKind.Object, "array" => v.ValueKind == JsonValueKind.Array, "string" => v.ValueKind == JsonValueKind.String, "boolean" => v.ValueKind is JsonValueKind.True or JsonValueKind.False, "null" => v.ValueKind == JsonValueKind.Null, "integer" => v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out _), "number" => v.ValueKind == JsonValueKind.Number, _ => false };
  /// <summary>
  /// Assumes the keyword, when present, holds an integer. GetInt64 throws otherwise.
  /// </summary>
  private static long Num(JsonElement v, string name, long fallback) => v.TryGetProperty(name, out var value) ? value.GetInt64() : fallback;
  internal static byte[] Body(object body, JsonElement schema) {
    // A JSON null schema means the operation takes no body, so anything other than null is
    // rejected.
    if (schema.ValueKind == JsonValueKind.Null) {
      if (body != null) {
        throw BraleTorException.Input("invalid_input");
      }
      return null;
    }
    try {
      // Serializing and then re-parsing puts the outgoing bytes through the same duplicate-key,
      // depth and schema checks used for responses. The 16 KiB cap counts UTF-8 bytes.
      var raw = JsonSerializer.SerializeToUtf8Bytes(body, Json);
      if (raw.Length > 16 * 1024) throw new Exception();
      var value = Parse(raw);
      if (!Valid(value, schema)) throw new Exception();
      // Semantic rules are picked by the name of the referenced schema. An inline schema gives an
      // empty name and gets none.
      Semantic(value, schema.TryGetProperty("$ref", out var r) ? r.GetString().Split('/')[^1] : "");
      return raw;
    } catch (BraleTorException) {
      throw;
    } catch {
      throw BraleTorException.Input("invalid_input");
    }
  }
  internal static void Semantic(JsonElement v, string name) {
    // Each branch assumes Valid has already confirmed the named properties exist as strings.
    if ((name is "ResourceInput" or "OfferingInput") && !Text(Str(v, "name"), 160)) throw BraleTorException.Input("invalid_input");
    if (name == "ResourceInput" && !Text(Str(v, "timeZone"), 100)) throw BraleTorException.Input("invalid_time_zone");
    if (name == "CustomerInput") { if (!Text(Str(v, "displayName"), 160)) throw BraleTorException.Input("invalid_customer"); if (v.TryGetProperty("email", out var em) && em.ValueKind != JsonValueKind.Null && (!Text(em.GetString(), 254) || !Regex.IsMatch(em.GetString(), @"\A[^@\s]+@[^@\s]+\z"))) throw BraleTorException.Input("invalid_customer"); if (v.TryGetProperty("phone", out var ph) && ph.ValueKind != JsonValueKind.Null && !Text(ph.GetString(), 32)) throw BraleTorException.Input("invalid_customer"); }
    if (name == "PublicBookingInput") Semantic(v.GetProperty("contact"), "CustomerInput");
    if (name == "BookingPageInput" && !Text(Str(v, "title"), 160)) throw BraleTorException.Input("invalid_input");
    // Multiplying by 1000 exposes precision finer than a millisecond. A fraction of .1234 gives
    // 123.4, and 123.4 % 1 is 0.4, so the value is rejected.
    if (name == "RescheduleInput" && (Instant(Str(v, "start")) * 1000 % 1 != 0 || Instant(Str(v, "expectedStart")) * 1000 % 1 != 0)) throw BraleTorException.Input("invalid_timestamp");
    // The URL must be absolute https on port 443, explicit or default. The host must be a DNS name
    // containing a dot, with no user info, query or fragment.
    if (name == "WebhookCreate" && (!Uri.TryCreate(Str(v, "url"), UriKind.Absolute, out var u) || u.Scheme != "https" || u.Port != 443 || u.HostNameType != UriHostNameType.Dns || !u.Host.Contains('.') || u.UserInfo != "" || u.Query != "" || u.Fragment != "")) throw BraleTorException.Input("invalid_webhook_url");
    if (name == "Hours") {
      var windows = new List<JsonElement>();
      foreach (var w in v.GetProperty("windows").EnumerateArray()) {
        var start = Str(w, "start"); var end = Str(w, "end");
        // Zero-padded HH:mm strings sort in time order under ordinal comparison, and 24:00 is
        // allowed only as an end. Two windows on the same weekday overlap when each starts before
        // the other ends. So 09:00-12:00 clashes with 11:00-13:00 but not with 12:00-13:00.
        if (!Regex.IsMatch(start, @"\A(?:[01][0-9]|2[0-3]):[0-5][0-9]\z") || !Regex.IsMatch(end, @"\A(?:(?:[01][0-9]|2[0-3]):[0-5][0-9]|24:00)\z") || string.CompareOrdinal(start, end) >= 0 || windows.Any(p => p.GetProperty("weekday").GetInt64() == w.GetProperty("weekday").GetInt64() && string.CompareOrdinal(Str(p, "start"), end) < 0 && string.CompareOrdinal(start, Str(p, "end")) < 0)) throw BraleTorException.Input("invalid_hours");
        windows.Add(w);
      }
    }
  }
  internal static string Str(JsonElement v, string p) => v.GetProperty(p).GetString();
  /// <summary>
  /// Checks a query string against the route's declared parameters. Missing required names, unknown
  /// names, and values failing their schema all raise invalid_query.
  /// </summary>
  internal static void Query(JsonElement route, Dictionary<string, string> q) {
    var allowed = new HashSet<string>();
    foreach (var p in route.GetProperty("parameters").EnumerateArray()) {
      var n = Str(p, "name"); allowed.Add(n);
      if (!q.TryGetValue(n, out var value)) { if (p.TryGetProperty("required", out var req) && req.ValueKind == JsonValueKind.True) throw BraleTorException.Input("invalid_query"); continue; }
      var s = p.GetProperty("schema");
      JsonElement qv;
      // Integer parameters are parsed with the invariant culture and wrapped as JSON numbers so
      // Valid can apply minimum and maximum. Everything else is validated as a JSON string.
      try { qv = Str(s, "type") == "integer" ? JsonSerializer.SerializeToElement(long.Parse(value, System.Globalization.CultureInfo.InvariantCulture)) : JsonSerializer.SerializeToElement(value); } catch { throw BraleTorException.Input("invalid_query"); }
      if (!Valid(qv, s)) throw BraleTorException.Input("invalid_query");
      // Outside paths ending in /events, after is a 32-hex id cursor. offeringId must always be an
      // id.
      if (n == "after" && !Str(route, "path").EndsWith("/events", StringComparison.Ordinal) || n == "offeringId") Id(value);
      if (n == "q" && !Text(value, 160)) throw BraleTorException.Input("invalid_query");
    }
    if (q.Keys.Any(k => !allowed.Contains(k))) throw BraleTorException.Input("invalid_query");
    // The range from to minus from must be positive and at most 604800 seconds, which is seven
    // days.
    if (q.TryGetValue("from", out var from)) { var seconds = Instant(q["to"]) - Instant(from); if (seconds <= 0 || seconds > 604800) throw BraleTorException.Input("invalid_range"); }
  }
  /// <summary>
  /// Accumulates every consistency check into ok and throws one invalid_response at the end, so a
  /// single mismatch rejects the whole response.
  /// </summary>
  internal static void Relations(string op, string path, Dictionary<string, string> q, byte[] bytes, JsonElement d, string scopeId) {
    JsonElement request = bytes == null ? default : Parse(bytes);
    bool ok = true;
    if (op is "setHours" or "getHours") try { Semantic(d, "Hours"); } catch { throw new BraleTorException("protocol", "invalid_response"); }
    if (d.TryGetProperty("items", out var items)) {
      // Paged lists: ids must rise strictly above the after cursor. nextAfter must be null, or the
      // page must be full and nextAfter must equal its last id. With limit 25 and 25 items,
      // nextAfter must be the 25th id.
      int limit = int.Parse(q.GetValueOrDefault("limit", "25"), System.Globalization.CultureInfo.InvariantCulture); var after = q.GetValueOrDefault("after", ""); ok &= items.GetArrayLength() <= limit;
      foreach (var item in items.EnumerateArray()) { var idValue = Str(item, "id"); ok &= string.CompareOrdinal(idValue, after) > 0; after = idValue; }
      ok &= d.GetProperty("nextAfter").ValueKind == JsonValueKind.Null || items.GetArrayLength() == limit && d.GetProperty("nextAfter").GetString() == after;
      if (op == "listWebhookDeliveries") foreach (var item in items.EnumerateArray()) ok &= Str(item, "subscriptionId") == path.Split('/')[2];
    }
    // For a path such as /x/abc, Split gives "", "x" and "abc", so index 2 is the id named in the
    // path, and the response must echo it.
    if (op is "getResource" or "updateResource" or "archiveResource" or "getOffering" or "updateOffering" or "archiveOffering" or "getBooking" or "cancel" or "rescheduleBooking" or "getCustomer" or "replaceCustomer" or "archiveCustomer" or "eraseCustomer" or "disableWebhook" or "getPublicBooking" or "cancelPublicBooking" or "reschedulePublicBooking") ok &= Str(d, "id") == path.Split('/')[2];
    if (d.TryGetProperty("status", out _) && d.TryGetProperty("start", out _)) ok &= Instant(Str(d, "end")) > Instant(Str(d, "start"));
    if (op is "cancel" or "cancelPublicBooking") ok &= Str(d, "status") == "cancelled";
    if (op is "book" or "bookPublic" or "rescheduleBooking" or "reschedulePublicBooking") ok &= Str(d, "status") == "confirmed" && Instant(Str(d, "start")) == Instant(Str(request, "start"));
    if (op == "book") ok &= Str(d, "offeringId") == Str(request, "offeringId") && (d.TryGetProperty("customerId", out var bc) ? bc.GetString() : null) == (request.TryGetProperty("customerId", out var rc) ? rc.GetString() : null);
    if (op == "bookPublic") ok &= Str(d.GetProperty("offering"), "id") == Str(request, "offeringId");
    if (op.StartsWith("archive", StringComparison.Ordinal)) ok &= d.GetProperty("archived").GetBoolean();
    if (op == "disableWebhook") ok &= !d.GetProperty("enabled").GetBoolean();
    if (op == "getPublicPage") ok &= Str(d, "id") == scopeId;
    if (d.TryGetProperty("page", out var page)) ok &= Str(page, "id") == scopeId;
    if (op is "availability" or "publicAvailability") {
      // Slots must fall inside the queried from-to range, each must have positive length, and
      // start times must rise strictly.
      var low = Instant(q["from"]); var high = Instant(q["to"]); decimal previous = -1;
      foreach (var slot in d.GetProperty("slots").EnumerateArray()) { var s = Instant(Str(slot, "start")); var e = Instant(Str(slot, "end")); ok &= s >= low && e <= high && s < e && s > previous; previous = s; }
    }
    if (op == "getUsage") {
      var asOf = DateTimeOffset.ParseExact(Str(d, "asOf")[..19] + "Z", "yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
      // The usage period must run from midnight UTC on the first of the month of asOf to the same
      // point one month later. Remaining is clamped at zero, so a limit of 100 with 120 used
      // expects 0.
      var expected = new DateTimeOffset(asOf.Year, asOf.Month, 1, 0, 0, 0, TimeSpan.Zero);
      var period = d.GetProperty("period"); ok &= Instant(Str(period, "start")) == expected.ToUnixTimeSeconds() && Instant(Str(period, "end")) == expected.AddMonths(1).ToUnixTimeSeconds();
      foreach (var counter in d.GetProperty("counters").EnumerateObject()) { var value = counter.Value; ok &= value.GetProperty("remaining").GetInt64() == Math.Max(0, value.GetProperty("limit").GetInt64() - value.GetProperty("used").GetInt64()); }
    }
    if (op is "pruneHistory" or "pruneExpiredReplays") {
      var deleted = d.GetProperty("deleted").GetInt64(); var limit = request.GetProperty("limit").GetInt64();
      // Prunes delete at most limit rows. hasMore may be true only when exactly limit rows were
      // deleted, and history keeps a cutoff 2592000 seconds, or 30 days, before asOf.
      ok &= deleted <= limit && (!d.GetProperty("hasMore").GetBoolean() || deleted == limit);
      if (op == "pruneHistory") ok &= Instant(Str(d, "asOf")) - Instant(Str(d, "cutoff")) == 2592000;
    }
    if (op == "events") {
      long requested = long.Parse(q.GetValueOrDefault("after", "0"), System.Globalization.CultureInfo.InvariantCulture);
      long retentionFloor = d.GetProperty("retentionFloor").GetInt64();
      long highWater = d.GetProperty("highWater").GetInt64();
      // Event sequences must rise strictly above both the requested cursor and the retention
      // floor, and stay at or below highWater. nextAfter must equal the last sequence, or the
      // starting point when no events were returned.
      long last = Math.Max(requested, retentionFloor);
      var events = d.GetProperty("events");
      ok &= retentionFloor <= highWater && events.GetArrayLength() <= int.Parse(q.GetValueOrDefault("limit", "100"), System.Globalization.CultureInfo.InvariantCulture);
      foreach (var item in events.EnumerateArray()) {
        long sequence = item.GetProperty("sequence").GetInt64();
        ok &= sequence > last && sequence <= highWater;
        last = sequence;
      }
      ok &= d.GetProperty("nextAfter").GetInt64() == last && last <= Math.Max(requested, highWater);
    }
    if (!ok) throw new BraleTorException("protocol", "invalid_response");
  }
}
