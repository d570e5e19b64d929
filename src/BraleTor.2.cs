/*
 * Two typed clients built on ClientCore wrap a remote booking service: a page-scoped client for
 * public booking and a workspace client that takes an environment and credential. Read and admin
 * calls go straight through CallAsync with an operation name, path segments, an optional body and
 * a query dictionary. Book, cancel and reschedule are split into a Prepare step, which builds an
 * immutable RequestIntent that carries an idempotency key, and an ExecuteAsync step that sends it.
 * Between those steps an intent can be saved with ExportPrivate and restored with ImportPrivate.
 * Secrets makes unpadded base64url random values, and Webhooks checks a timestamped HMAC-SHA256
 * signature.
 */
using System.Buffers.Binary;
using System.Buffers.Text;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http.Headers;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
namespace BraleTor {
/// <summary>
/// Only WorkspaceClient receives a value of this enum; PublicBookingClient's constructor takes just
/// a page id and options.
/// </summary>
public enum Environment { Test, Live }
/// <summary>
/// Has no credential of its own; booking-level access is passed per call as tokens, which go
/// through Access.
/// </summary>
public sealed class PublicBookingClient:ClientCore {
public PublicBookingClient(string pageId,ClientOptions options):base(pageId,options){}
/// <summary>
/// Reads pass null as the body and an empty final dictionary; only the booking calls below fill
/// that slot, using Access.
/// </summary>
public Task<PublicPage> GetPageAsync(CancellationToken cancellationToken=default)=>CallAsync<PublicPage>("getPublicPage",Array.Empty<string>(),null,new Dictionary<string,string>(),null,new(),cancellationToken);
/// <summary>
/// Query takes alternating name and value arguments, so every second argument is a parameter name
/// and the one after it is that parameter's value.
/// </summary>
public Task<PublicOfferingPage> ListOfferingsAsync(string after,long limit,CancellationToken cancellationToken=default)=>CallAsync<PublicOfferingPage>("listPublicOfferings",Array.Empty<string>(),null,Query("after",after,"limit",limit),null,new(),cancellationToken);
public Task<Availability> AvailabilityAsync(string offeringId,string from,string to,CancellationToken cancellationToken=default)=>CallAsync<Availability>("publicAvailability",Array.Empty<string>(),null,Query("offeringId",offeringId,"from",from,"to",to),null,new(),cancellationToken);
/// <summary>
/// Builds the request without sending it. Booking is the only call that passes both the booking
/// token and the contact token to Access; get, cancel and reschedule pass only the booking token.
/// </summary>
public RequestIntent PrepareBook(PublicBookingInput body,string idempotencyKey,string bookingToken,string contactToken)=>Prepare("bookPublic",Array.Empty<string>(),body,idempotencyKey,Access(bookingToken,contactToken));
public Task<PublicBooking> BookAsync(PublicBookingInput body,string idempotencyKey,string bookingToken,string contactToken,CancellationToken cancellationToken=default)=>ExecuteAsync<PublicBooking>(PrepareBook(body,idempotencyKey,bookingToken,contactToken),cancellationToken);
public Task<PublicBooking> GetBookingAsync(string bookingId,string bookingToken,CancellationToken cancellationToken=default)=>CallAsync<PublicBooking>("getPublicBooking",new[]{bookingId},null,new(),null,Access(bookingToken,null),cancellationToken);
/// <summary>
/// Passes an Empty instance as the body where the read calls pass null.
/// </summary>
public RequestIntent PrepareCancel(string bookingId,string idempotencyKey,string bookingToken)=>Prepare("cancelPublicBooking",new[]{bookingId},new Empty(),idempotencyKey,Access(bookingToken,null));
public Task<PublicBooking> CancelAsync(string bookingId,string idempotencyKey,string bookingToken,CancellationToken cancellationToken=default)=>ExecuteAsync<PublicBooking>(PrepareCancel(bookingId,idempotencyKey,bookingToken),cancellationToken);
public RequestIntent PrepareReschedule(string bookingId,RescheduleInput body,string idempotencyKey,string bookingToken)=>Prepare("reschedulePublicBooking",new[]{bookingId},body,idempotencyKey,Access(bookingToken,null));
public Task<PublicBooking> RescheduleAsync(string bookingId,RescheduleInput body,string idempotencyKey,string bookingToken,CancellationToken cancellationToken=default)=>ExecuteAsync<PublicBooking>(PrepareReschedule(bookingId,body,idempotencyKey,bookingToken),cancellationToken);
/// <summary>
/// Non-generic entry point for an imported intent: it fixes the result type to PublicBooking, and
/// the explicit type argument sends the call to the inherited generic ExecuteAsync.
/// </summary>
public Task<PublicBooking> ExecuteAsync(RequestIntent intent,CancellationToken cancellationToken=default)=>ExecuteAsync<PublicBooking>(intent,cancellationToken);
}
/// <summary>
/// Snapshot of one prepared request. Its fields are internal and its ToString hides them, so
/// outside code can only execute the intent or export it.
/// </summary>
public sealed class RequestIntent{
/// <summary>
/// Holds the only copy of the body; the Body property below returns a fresh array from ToArray on
/// each read, so callers cannot change the stored bytes.
/// </summary>
private readonly byte[] bytes;
internal string Operation{get;}internal string Path{get;}internal string Key{get;}internal string Scope{get;}internal string CreatedAt{get;}
internal byte[] Body=>bytes.ToArray();
internal IReadOnlyDictionary<string,string> Headers{get;}
internal RequestIntent(string operation,string path,byte[] body,string key,string scope,Dictionary<string,string> headers,string createdAt){
// Copies the body and the headers into new objects, so later changes to the caller's array or
// dictionary do not reach the intent.
Operation=operation;Path=path;bytes=body.ToArray();Key=key;Scope=scope;Headers=new ReadOnlyDictionary<string,string>(new Dictionary<string,string>(headers));CreatedAt=createdAt;
}
/// <summary>
/// Stores the body as a UTF-8 string, so only bytes that are valid UTF-8 round-trip unchanged.
/// Headers are written as a JSON object, and version is fixed at 1 to match the check in
/// ImportPrivate.
/// </summary>
public byte[] ExportPrivate()=>JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string,object?>{
["version"]=1,["operation"]=Operation,["path"]=Path,["body"]=Encoding.UTF8.GetString(bytes),["idempotencyKey"]=Key,["scope"]=Scope,["headers"]=Headers,["createdAt"]=CreatedAt
},Protocol.Json);
/// <summary>
/// Every failure, whether a bare Exception from a check, a JSON error or an error from a Protocol
/// helper, is turned into the single input error "invalid_intent".
/// </summary>
public static RequestIntent ImportPrivate(byte[] raw){
try{
// Rejects null or anything over 131072 bytes (128 KiB) before any parsing.
if(raw==null||raw.Length>131072)throw new Exception();var e=Protocol.Parse(raw);
var names=new[]{"version","operation","path","body","idempotencyKey","scope","headers","createdAt"};
// The set of property names must equal the eight exported names exactly, so a missing or extra
// field fails. version must be an int that equals 1.
if(!e.EnumerateObject().Select(p=>p.Name).ToHashSet().SetEquals(names)||(!e.GetProperty("version").TryGetInt32(out var v)||v!=1))throw new Exception();
// Headers is the one field that is not a string; it is checked separately below.
foreach(var n in new[]{"operation","path","body","idempotencyKey","scope","createdAt"})if(e.GetProperty(n).ValueKind!=JsonValueKind.String)throw new Exception();
// The body is re-encoded to UTF-8 and capped at 16384 bytes, which is tighter than the 131072-byte
// limit on the whole document.
var body=Encoding.UTF8.GetBytes(Protocol.Str(e,"body"));if(body.Length>16384)throw new Exception();
// Both return values are discarded, so these calls serve only as checks; any exception they raise
// ends in invalid_intent.
Protocol.Key(Protocol.Str(e,"idempotencyKey"));Protocol.Instant(Protocol.Str(e,"createdAt"));
// Each header value must be a JSON string. A repeated header name makes Dictionary.Add throw, and
// a headers value that is not an object makes EnumerateObject throw; both lead to invalid_intent.
var headers=new Dictionary<string,string>();foreach(var p in e.GetProperty("headers").EnumerateObject()){if(p.Value.ValueKind!=JsonValueKind.String)throw new Exception();headers.Add(p.Name,p.Value.GetString()!);}
return new RequestIntent(Protocol.Str(e,"operation"),Protocol.Str(e,"path"),body,Protocol.Str(e,"idempotencyKey"),Protocol.Str(e,"scope"),headers,Protocol.Str(e,"createdAt"));
}
catch{throw BraleTorException.Input("invalid_intent");}
}
/// <summary>
/// Keeps the path, body, key and headers out of logs and debugger views.
/// </summary>
public override string ToString()=>"BraleTor.RequestIntent [private]";
}
/// <summary>
/// Each value is random bytes encoded as base64url with the padding removed. 24 bytes give 32
/// characters with no padding to remove; 32 bytes give 44 characters, of which the one trailing '='
/// is trimmed, leaving 43.
/// </summary>
public static class Secrets{
public static string NewIdempotencyKey()=>Random(24);
public static string NewBookingToken()=>Random(32);
public static string NewContactToken()=>Random(32);
static string Random(int n)=>Convert.ToBase64String(RandomNumberGenerator.GetBytes(n)).TrimEnd('=').Replace('+','-').Replace('/','_');
}
public static class Webhooks{
/// <summary>
/// Returns false for a malformed, stale or mismatched signature. It throws only when the clock
/// value or tolerance argument is invalid, which is checked outside the try.
/// </summary>
public static bool Verify(byte[] body,string signature,string secret,long? nowEpochSeconds=null,int toleranceSeconds=300){
var now=nowEpochSeconds??DateTimeOffset.UtcNow.ToUnixTimeSeconds();
// Tolerance must be between 0 and 3600 seconds, and a supplied clock must not be negative.
if(now<0||toleranceSeconds<0||toleranceSeconds>3600)throw BraleTorException.Input("invalid_webhook_tolerance");
try{
// Expected form: "t=" plus a decimal of up to 20 digits with no leading zero, then ",v1=" plus 64
// lowercase hex digits. Anything else, or a body over 16384 bytes, fails before any key work.
if(body==null||body.Length>16384||signature==null||!Regex.IsMatch(signature,@"\At=(0|[1-9][0-9]{0,19}),v1=[0-9a-f]{64}\z"))return false;
Protocol.Token(secret);
// Takes the digits between "t=" and the first comma; the regex above guarantees that this comma
// exists.
var t=signature[2..signature.IndexOf(',')];
// BigInteger holds timestamps of up to 20 digits that would overflow a long. Example: with t=1000
// and a tolerance of 300, a clock of 1300 passes (difference 300) and 1301 fails.
if(BigInteger.Abs(now-BigInteger.Parse(t,NumberStyles.None,CultureInfo.InvariantCulture))>toleranceSeconds)return false;
// Reads the secret as base64url and appends one '='. Decoding works only when exactly one pad
// character completes it, as for a 43-character value from 32 bytes; otherwise the exception is
// caught and the method returns false.
var key=Convert.FromBase64String(secret.Replace('-','+').Replace('_','/')+"=");
// The MAC input is the ASCII timestamp, a dot, and then the raw body bytes, so re-serializing the
// body would change the result.
var prefix=Encoding.ASCII.GetBytes(t+".");var signed=new byte[prefix.Length+body.Length];prefix.CopyTo(signed,0);body.CopyTo(signed,prefix.Length);
var actual=HMACSHA256.HashData(key,signed);
byte[] expected=Convert.FromHexString(signature[(signature.IndexOf("v1=",StringComparison.Ordinal)+3)..]);
// Both arrays are 32 bytes; the constant-time comparison keeps timing from showing how many
// leading bytes match.
return CryptographicOperations.FixedTimeEquals(actual,expected);
}
catch{return false;}
}
}
/// <summary>
/// Unlike the public client, it is built with an environment and a credential. All of its methods
/// go through CallAsync or Prepare/ExecuteAsync on ClientCore.
/// </summary>
public sealed class WorkspaceClient:ClientCore {
public WorkspaceClient(string workspaceId,Environment environment,string credential,ClientOptions options):base(workspaceId,environment,credential,options){}
public Task<Resource> CreateResourceAsync(ResourceInput body,CancellationToken cancellationToken=default)=>CallAsync<Resource>("createResource",Array.Empty<string>(),body,new(),null,new(),cancellationToken);
public Task<ResourcePage> ListResourcesAsync(string after,long limit,string q,CancellationToken cancellationToken=default)=>CallAsync<ResourcePage>("listResources",Array.Empty<string>(),null,Query("after",after,"limit",limit,"q",q),null,new(),cancellationToken);
public Task<Hours> ReplaceHoursAsync(string resourceId,Hours body,CancellationToken cancellationToken=default)=>CallAsync<Hours>("setHours",new[]{resourceId},body,new(),null,new(),cancellationToken);
public Task<Hours> GetHoursAsync(string resourceId,CancellationToken cancellationToken=default)=>CallAsync<Hours>("getHours",new[]{resourceId},null,new(),null,new(),cancellationToken);
public Task<Offering> CreateOfferingAsync(OfferingInput body,CancellationToken cancellationToken=default)=>CallAsync<Offering>("createOffering",Array.Empty<string>(),body,new(),null,new(),cancellationToken);
public Task<OfferingPage> ListOfferingsAsync(string after,long limit,string q,CancellationToken cancellationToken=default)=>CallAsync<OfferingPage>("listOfferings",Array.Empty<string>(),null,Query("after",after,"limit",limit,"q",q),null,new(),cancellationToken);
public Task<Availability> AvailabilityAsync(string offeringId,string from,string to,CancellationToken cancellationToken=default)=>CallAsync<Availability>("availability",Array.Empty<string>(),null,Query("offeringId",offeringId,"from",from,"to",to),null,new(),cancellationToken);
/// <summary>
/// Only book, cancel and reschedule take an idempotency key and return a preparable intent;
/// creates, replaces, archives and erases are sent directly through CallAsync.
/// </summary>
public RequestIntent PrepareBook(BookingInput body,string idempotencyKey)=>Prepare("book",Array.Empty<string>(),body,idempotencyKey,new());
public Task<Booking> BookAsync(BookingInput body,string idempotencyKey,CancellationToken cancellationToken=default)=>ExecuteAsync<Booking>(PrepareBook(body,idempotencyKey),cancellationToken);
public Task<BookingPage> ListBookingsAsync(string after,long limit,CancellationToken cancellationToken=default)=>CallAsync<BookingPage>("listBookings",Array.Empty<string>(),null,Query("after",after,"limit",limit),null,new(),cancellationToken);
public RequestIntent PrepareCancel(string bookingId,string idempotencyKey)=>Prepare("cancel",new[]{bookingId},new Empty(),idempotencyKey,new());
public Task<Booking> CancelAsync(string bookingId,string idempotencyKey,CancellationToken cancellationToken=default)=>ExecuteAsync<Booking>(PrepareCancel(bookingId,idempotencyKey),cancellationToken);
/// <summary>
/// The event cursor "after" is a number, while the other list calls page with a string cursor.
/// </summary>
public Task<Events> EventsAsync(long after,long limit,CancellationToken cancellationToken=default)=>CallAsync<Events>("events",Array.Empty<string>(),null,Query("after",after,"limit",limit),null,new(),cancellationToken);
public Task<Resource> GetResourceAsync(string resourceId,CancellationToken cancellationToken=default)=>CallAsync<Resource>("getResource",new[]{resourceId},null,new(),null,new(),cancellationToken);
public Task<Resource> ReplaceResourceAsync(string resourceId,ResourceInput body,CancellationToken cancellationToken=default)=>CallAsync<Resource>("updateResource",new[]{resourceId},body,new(),null,new(),cancellationToken);
public Task<Offering> GetOfferingAsync(string offeringId,CancellationToken cancellationToken=default)=>CallAsync<Offering>("getOffering",new[]{offeringId},null,new(),null,new(),cancellationToken);
public Task<Offering> ReplaceOfferingAsync(string offeringId,OfferingInput body,CancellationToken cancellationToken=default)=>CallAsync<Offering>("updateOffering",new[]{offeringId},body,new(),null,new(),cancellationToken);
public Task<Booking> GetBookingAsync(string bookingId,CancellationToken cancellationToken=default)=>CallAsync<Booking>("getBooking",new[]{bookingId},null,new(),null,new(),cancellationToken);
public Task<WebhookCreated> CreateWebhookAsync(WebhookCreate body,CancellationToken cancellationToken=default)=>CallAsync<WebhookCreated>("createWebhook",Array.Empty<string>(),body,new(),null,new(),cancellationToken);
public Task<WebhookPage> ListWebhooksAsync(string after,long limit,CancellationToken cancellationToken=default)=>CallAsync<WebhookPage>("listWebhooks",Array.Empty<string>(),null,Query("after",after,"limit",limit),null,new(),cancellationToken);
/// <summary>
/// State changes with no input data, such as disable, archive and erase, send an Empty body rather
/// than null.
/// </summary>
public Task<Webhook> DisableWebhookAsync(string subscriptionId,CancellationToken cancellationToken=default)=>CallAsync<Webhook>("disableWebhook",new[]{subscriptionId},new Empty(),new(),null,new(),cancellationToken);
public Task<WebhookDeliveryPage> ListWebhookDeliveriesAsync(string subscriptionId,string after,long limit,CancellationToken cancellationToken=default)=>CallAsync<WebhookDeliveryPage>("listWebhookDeliveries",new[]{subscriptionId},null,Query("after",after,"limit",limit),null,new(),cancellationToken);
public Task<Usage> GetUsageAsync(CancellationToken cancellationToken=default)=>CallAsync<Usage>("getUsage",Array.Empty<string>(),null,new(),null,new(),cancellationToken);
public RequestIntent PrepareRescheduleBooking(string bookingId,RescheduleInput body,string idempotencyKey)=>Prepare("rescheduleBooking",new[]{bookingId},body,idempotencyKey,new());
public Task<Booking> RescheduleBookingAsync(string bookingId,RescheduleInput body,string idempotencyKey,CancellationToken cancellationToken=default)=>ExecuteAsync<Booking>(PrepareRescheduleBooking(bookingId,body,idempotencyKey),cancellationToken);
public Task<Resource> ArchiveResourceAsync(string resourceId,CancellationToken cancellationToken=default)=>CallAsync<Resource>("archiveResource",new[]{resourceId},new Empty(),new(),null,new(),cancellationToken);
public Task<Offering> ArchiveOfferingAsync(string offeringId,CancellationToken cancellationToken=default)=>CallAsync<Offering>("archiveOffering",new[]{offeringId},new Empty(),new(),null,new(),cancellationToken);
public Task<HistoryPruneResult> PruneHistoryAsync(HistoryPruneInput body,CancellationToken cancellationToken=default)=>CallAsync<HistoryPruneResult>("pruneHistory",Array.Empty<string>(),body,new(),null,new(),cancellationToken);
public Task<Customer> CreateCustomerAsync(CustomerInput body,CancellationToken cancellationToken=default)=>CallAsync<Customer>("createCustomer",Array.Empty<string>(),body,new(),null,new(),cancellationToken);
public Task<CustomerPage> ListCustomersAsync(string after,long limit,string q,CancellationToken cancellationToken=default)=>CallAsync<CustomerPage>("listCustomers",Array.Empty<string>(),null,Query("after",after,"limit",limit,"q",q),null,new(),cancellationToken);
public Task<Customer> GetCustomerAsync(string customerId,CancellationToken cancellationToken=default)=>CallAsync<Customer>("getCustomer",new[]{customerId},null,new(),null,new(),cancellationToken);
public Task<Customer> ReplaceCustomerAsync(string customerId,CustomerInput body,CancellationToken cancellationToken=default)=>CallAsync<Customer>("replaceCustomer",new[]{customerId},body,new(),null,new(),cancellationToken);
public Task<Customer> ArchiveCustomerAsync(string customerId,CancellationToken cancellationToken=default)=>CallAsync<Customer>("archiveCustomer",new[]{customerId},new Empty(),new(),null,new(),cancellationToken);
public Task<CustomerErased> EraseCustomerAsync(string customerId,CancellationToken cancellationToken=default)=>CallAsync<CustomerErased>("eraseCustomer",new[]{customerId},new Empty(),new(),null,new(),cancellationToken);
public Task<MaintenanceResult> PruneExpiredReplaysAsync(MaintenanceInput body,CancellationToken cancellationToken=default)=>CallAsync<MaintenanceResult>("pruneExpiredReplays",Array.Empty<string>(),body,new(),null,new(),cancellationToken);
public Task<BookingPageSettings> GetBookingPageAsync(CancellationToken cancellationToken=default)=>CallAsync<BookingPageSettings>("getBookingPage",Array.Empty<string>(),null,new(),null,new(),cancellationToken);
public Task<BookingPageSettings> ReplaceBookingPageAsync(BookingPageInput body,CancellationToken cancellationToken=default)=>CallAsync<BookingPageSettings>("replaceBookingPage",Array.Empty<string>(),body,new(),null,new(),cancellationToken);
/// <summary>
/// Fixes the result type to Booking for intents from this client's Prepare methods.
/// </summary>
public Task<Booking> ExecuteAsync(RequestIntent intent,CancellationToken cancellationToken=default)=>ExecuteAsync<Booking>(intent,cancellationToken);
}
}
