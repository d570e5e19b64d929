/*
 * Immutable data types that System.Text.Json reads from and writes to JSON. Each type exposes
 * get-only properties with fixed JSON names and fills them only through a constructor marked
 * JsonConstructor, so deserialization has to go through that constructor. Types holding a list
 * copy it into a read-only array and throw BraleTorException.Input("invalid_input") on a null
 * list; the other constructors store each argument as given, with no check. Larger types nest
 * smaller ones: Usage holds UsagePeriod and UsageCounters, and UsageCounters holds eight
 * UsageCounter values. Every ToString returns only a fixed label, so string output never carries
 * field values.
 */
namespace BraleTor;
// BraleTor.Events.
public sealed class Events
{
    /// <summary>
    /// The property is named Items, but its JSON name is "events". System.Text.Json matches the
    /// constructor's items parameter to this property by CLR name, so the array under "events" is
    /// what reaches the constructor. By default, a document without "events" passes null, and the
    /// constructor then throws.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("events")] public System.Collections.Generic.IReadOnlyList<BraleTor.BookingEvent> Items { get; }
    /// <summary>
    /// This cursor is a long, unlike the nullable string NextAfter on the page types below, so the
    /// two kinds of cursor cannot be used in place of each other.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("nextAfter")] public long NextAfter { get; }
    [System.Text.Json.Serialization.JsonPropertyName("retentionFloor")] public long RetentionFloor { get; }
    /// <summary>
    /// RetentionFloor and HighWater are stored exactly as sent. The constructor does not require
    /// RetentionFloor &lt;= NextAfter &lt;= HighWater or any other order among the three, so code
    /// that compares them has to cope with any combination.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("highWater")] public long HighWater { get; }

    /// <summary>
    /// The properties have no setters, so this constructor is the only way values get in; the
    /// serializer calls it with one argument per matched property.
    /// </summary>
    [System.Text.Json.Serialization.JsonConstructor]
    public Events(System.Collections.Generic.IReadOnlyList<BraleTor.BookingEvent> items, long nextAfter, long retentionFloor, long highWater)
    {
        // The list is copied into a fresh array and wrapped read-only, so later changes to the
        // caller's list never show through Items. A null list throws
        // BraleTorException.Input("invalid_input") before any property is set, while an empty list
        // is accepted and gives an empty Items.
        Items = System.Array.AsReadOnly(System.Linq.Enumerable.ToArray(items ?? throw BraleTor.BraleTorException.Input("invalid_input")));
        NextAfter = nextAfter;
        RetentionFloor = retentionFloor;
        HighWater = highWater;
    }

    /// <summary>
    /// Returns a constant label instead of property values, so logging or interpolating an Events
    /// never prints its contents. Every type below repeats this pattern with its own label.
    /// </summary>
    public override string ToString() => "BraleTor.Events [redacted]";
}
        
// BraleTor.HistoryPruneInput.
public sealed class HistoryPruneInput
{
    [System.Text.Json.Serialization.JsonPropertyName("kind")] public string Kind { get; }
    /// <summary>
    /// Kind is free text and Limit is any long. Neither is checked here, so a kind outside any
    /// expected set, or a limit of 0 or -5, is stored unchanged.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("limit")] public long Limit { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public HistoryPruneInput(string kind, long limit)
    {
        Kind = kind;
        Limit = limit;
    }

    public override string ToString() => "BraleTor.HistoryPruneInput [redacted]";
}
        
// BraleTor.HistoryPruneResult.
public sealed class HistoryPruneResult
{
    [System.Text.Json.Serialization.JsonPropertyName("asOf")] public string AsOf { get; }
    /// <summary>
    /// AsOf and Cutoff stay as strings and are never parsed, so their format is whatever the JSON
    /// carried.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("cutoff")] public string Cutoff { get; }
    [System.Text.Json.Serialization.JsonPropertyName("deleted")] public long Deleted { get; }
    /// <summary>
    /// Deleted and HasMore are independent. Nothing here ties HasMore to how many rows were
    /// deleted, so deleted 0 with hasMore true is accepted as is.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("hasMore")] public bool HasMore { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public HistoryPruneResult(string asOf, string cutoff, long deleted, bool hasMore)
    {
        AsOf = asOf;
        Cutoff = cutoff;
        Deleted = deleted;
        HasMore = hasMore;
    }

    public override string ToString() => "BraleTor.HistoryPruneResult [redacted]";
}
        
// BraleTor.Hours.
public sealed class Hours
{
    /// <summary>
    /// The windows are held in input order with duplicates kept. They are neither sorted by Weekday
    /// nor checked for overlap.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("windows")] public System.Collections.Generic.IReadOnlyList<BraleTor.HoursWindow> Windows { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public Hours(System.Collections.Generic.IReadOnlyList<BraleTor.HoursWindow> windows)
    {
        // This follows the same null and copy rule as Events: a null windows argument throws
        // invalid_input, while an empty list gives zero windows rather than an error.
        Windows = System.Array.AsReadOnly(System.Linq.Enumerable.ToArray(windows ?? throw BraleTor.BraleTorException.Input("invalid_input")));
    }

    public override string ToString() => "BraleTor.Hours [redacted]";
}
        
// BraleTor.MaintenanceInput.
public sealed class MaintenanceInput
{
    /// <summary>
    /// Limit is stored with no range check, so 0 or a negative value comes back unchanged from the
    /// Limit property.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("limit")] public long Limit { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public MaintenanceInput(long limit)
    {
        Limit = limit;
    }

    public override string ToString() => "BraleTor.MaintenanceInput [redacted]";
}
        
// BraleTor.MaintenanceResult.
public sealed class MaintenanceResult
{
    /// <summary>
    /// This type has AsOf, Deleted and HasMore in common with HistoryPruneResult but has no Cutoff.
    /// The two classes share no base type, so code that handles both reads each one separately.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("asOf")] public string AsOf { get; }
    [System.Text.Json.Serialization.JsonPropertyName("deleted")] public long Deleted { get; }
    [System.Text.Json.Serialization.JsonPropertyName("hasMore")] public bool HasMore { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public MaintenanceResult(string asOf, long deleted, bool hasMore)
    {
        AsOf = asOf;
        Deleted = deleted;
        HasMore = hasMore;
    }

    public override string ToString() => "BraleTor.MaintenanceResult [redacted]";
}
        
// BraleTor.Offering.
public sealed class Offering
{
    [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; }
    [System.Text.Json.Serialization.JsonPropertyName("name")] public string Name { get; }
    /// <summary>
    /// ResourceId is a plain string. The constructor does not check that it matches the Id of any
    /// Resource.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("resourceId")] public string ResourceId { get; }
    /// <summary>
    /// DurationMinutes takes any long, including 0 or a negative number.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("durationMinutes")] public long DurationMinutes { get; }
    /// <summary>
    /// Archived is a plain flag. Nothing here stops an archived offering from appearing in an
    /// OfferingPage.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("archived")] public bool Archived { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public Offering(string id, string name, string resourceId, long durationMinutes, bool archived)
    {
        Id = id;
        Name = name;
        ResourceId = resourceId;
        DurationMinutes = durationMinutes;
        Archived = archived;
    }

    public override string ToString() => "BraleTor.Offering [redacted]";
}
        
// BraleTor.OfferingInput.
public sealed class OfferingInput
{
    /// <summary>
    /// This type carries Offering's fields except Id and Archived, so neither of those can be
    /// supplied through it.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("name")] public string Name { get; }
    [System.Text.Json.Serialization.JsonPropertyName("resourceId")] public string ResourceId { get; }
    [System.Text.Json.Serialization.JsonPropertyName("durationMinutes")] public long DurationMinutes { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public OfferingInput(string name, string resourceId, long durationMinutes)
    {
        Name = name;
        ResourceId = resourceId;
        DurationMinutes = durationMinutes;
    }

    public override string ToString() => "BraleTor.OfferingInput [redacted]";
}
        
// BraleTor.OfferingPage.
public sealed class OfferingPage
{
    /// <summary>
    /// The same null and copy rule as Events applies here, so Items is never null once the object
    /// has been built.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("items")] public System.Collections.Generic.IReadOnlyList<BraleTor.Offering> Items { get; }
    /// <summary>
    /// NextAfter may be null and is passed through unchanged. The constructor does not relate it to
    /// whether Items is empty.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("nextAfter")] public System.String? NextAfter { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public OfferingPage(System.Collections.Generic.IReadOnlyList<BraleTor.Offering> items, string? nextAfter)
    {
        Items = System.Array.AsReadOnly(System.Linq.Enumerable.ToArray(items ?? throw BraleTor.BraleTorException.Input("invalid_input")));
        NextAfter = nextAfter;
    }

    public override string ToString() => "BraleTor.OfferingPage [redacted]";
}
        
// BraleTor.PublicBooking.
public sealed class PublicBooking
{
    [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; }
    [System.Text.Json.Serialization.JsonPropertyName("start")] public string Start { get; }
    [System.Text.Json.Serialization.JsonPropertyName("end")] public string End { get; }
    /// <summary>
    /// Status is free text and is not checked against any fixed set of values.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("status")] public string Status { get; }
    /// <summary>
    /// Offering is stored by reference with no null check, unlike the list types. A non-nullable
    /// annotation only produces compile-time warnings, so a JSON null can still arrive here.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("offering")] public BraleTor.PublicOffering Offering { get; }
    [System.Text.Json.Serialization.JsonPropertyName("page")] public BraleTor.PublicPage? Page { get; }
    /// <summary>
    /// Page and PageEnabled are independent. The constructor accepts any pairing, such as
    /// pageEnabled true with page null, so Page cannot be inferred from PageEnabled.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("pageEnabled")] public bool PageEnabled { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public PublicBooking(string id, string start, string end, string status, BraleTor.PublicOffering offering, BraleTor.PublicPage? page, bool pageEnabled)
    {
        Id = id;
        Start = start;
        End = end;
        Status = status;
        Offering = offering;
        Page = page;
        PageEnabled = pageEnabled;
    }

    public override string ToString() => "BraleTor.PublicBooking [redacted]";
}
        
// BraleTor.PublicBookingInput.
public sealed class PublicBookingInput
{
    /// <summary>
    /// This type names an offering only by OfferingId and gives only a Start; it carries no End.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("offeringId")] public string OfferingId { get; }
    [System.Text.Json.Serialization.JsonPropertyName("start")] public string Start { get; }
    /// <summary>
    /// Contact is stored by reference without a null check.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("contact")] public BraleTor.CustomerInput Contact { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public PublicBookingInput(string offeringId, string start, BraleTor.CustomerInput contact)
    {
        OfferingId = offeringId;
        Start = start;
        Contact = contact;
    }

    public override string ToString() => "BraleTor.PublicBookingInput [redacted]";
}
        
// BraleTor.PublicOffering.
public sealed class PublicOffering
{
    /// <summary>
    /// This type shares Id, Name and DurationMinutes with Offering, leaves out ResourceId and
    /// Archived, and adds TimeZone, a field that Resource has and Offering lacks.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; }
    [System.Text.Json.Serialization.JsonPropertyName("name")] public string Name { get; }
    [System.Text.Json.Serialization.JsonPropertyName("durationMinutes")] public long DurationMinutes { get; }
    [System.Text.Json.Serialization.JsonPropertyName("timeZone")] public string TimeZone { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public PublicOffering(string id, string name, long durationMinutes, string timeZone)
    {
        Id = id;
        Name = name;
        DurationMinutes = durationMinutes;
        TimeZone = timeZone;
    }

    public override string ToString() => "BraleTor.PublicOffering [redacted]";
}
        
// BraleTor.PublicOfferingPage.
public sealed class PublicOfferingPage
{
    /// <summary>
    /// The same null and copy rule as Events applies, so Items is never null after construction.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("items")] public System.Collections.Generic.IReadOnlyList<BraleTor.PublicOffering> Items { get; }
    [System.Text.Json.Serialization.JsonPropertyName("nextAfter")] public System.String? NextAfter { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public PublicOfferingPage(System.Collections.Generic.IReadOnlyList<BraleTor.PublicOffering> items, string? nextAfter)
    {
        Items = System.Array.AsReadOnly(System.Linq.Enumerable.ToArray(items ?? throw BraleTor.BraleTorException.Input("invalid_input")));
        NextAfter = nextAfter;
    }

    public override string ToString() => "BraleTor.PublicOfferingPage [redacted]";
}
        
// BraleTor.PublicPage.
public sealed class PublicPage
{
    [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; }
    [System.Text.Json.Serialization.JsonPropertyName("title")] public string Title { get; }
    /// <summary>
    /// Environment is free text and is not checked against any set of values.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("environment")] public string Environment { get; }
    /// <summary>
    /// This is the only optional constructor parameter among these types. When the JSON omits
    /// "emailNotifications", the default null is used, which gives three states: true, false, and
    /// not set.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("emailNotifications")] public bool? EmailNotifications { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public PublicPage(string id, string title, string environment, bool? emailNotifications = null)
    {
        Id = id;
        Title = title;
        Environment = environment;
        EmailNotifications = emailNotifications;
    }

    public override string ToString() => "BraleTor.PublicPage [redacted]";
}
        
// BraleTor.RescheduleInput.
public sealed class RescheduleInput
{
    /// <summary>
    /// ExpectedStart and Start are both plain strings. The constructor neither parses nor compares
    /// them, so equal, reversed or malformed values are all stored as given.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("expectedStart")] public string ExpectedStart { get; }
    [System.Text.Json.Serialization.JsonPropertyName("start")] public string Start { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public RescheduleInput(string expectedStart, string start)
    {
        ExpectedStart = expectedStart;
        Start = start;
    }

    public override string ToString() => "BraleTor.RescheduleInput [redacted]";
}
        
// BraleTor.Resource.
public sealed class Resource
{
    [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; }
    [System.Text.Json.Serialization.JsonPropertyName("name")] public string Name { get; }
    [System.Text.Json.Serialization.JsonPropertyName("timeZone")] public string TimeZone { get; }
    /// <summary>
    /// Capacity takes any long with no check, so 0 or a negative value passes through.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("capacity")] public long Capacity { get; }
    [System.Text.Json.Serialization.JsonPropertyName("archived")] public bool Archived { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public Resource(string id, string name, string timeZone, long capacity, bool archived)
    {
        Id = id;
        Name = name;
        TimeZone = timeZone;
        Capacity = capacity;
        Archived = archived;
    }

    public override string ToString() => "BraleTor.Resource [redacted]";
}
        
// BraleTor.ResourceInput.
public sealed class ResourceInput
{
    /// <summary>
    /// This type has the same fields as Resource minus Id and Archived.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("name")] public string Name { get; }
    [System.Text.Json.Serialization.JsonPropertyName("timeZone")] public string TimeZone { get; }
    [System.Text.Json.Serialization.JsonPropertyName("capacity")] public long Capacity { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public ResourceInput(string name, string timeZone, long capacity)
    {
        Name = name;
        TimeZone = timeZone;
        Capacity = capacity;
    }

    public override string ToString() => "BraleTor.ResourceInput [redacted]";
}
        
// BraleTor.ResourcePage.
public sealed class ResourcePage
{
    /// <summary>
    /// The same null and copy rule as Events applies, so Items is never null after construction.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("items")] public System.Collections.Generic.IReadOnlyList<BraleTor.Resource> Items { get; }
    [System.Text.Json.Serialization.JsonPropertyName("nextAfter")] public System.String? NextAfter { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public ResourcePage(System.Collections.Generic.IReadOnlyList<BraleTor.Resource> items, string? nextAfter)
    {
        Items = System.Array.AsReadOnly(System.Linq.Enumerable.ToArray(items ?? throw BraleTor.BraleTorException.Input("invalid_input")));
        NextAfter = nextAfter;
    }

    public override string ToString() => "BraleTor.ResourcePage [redacted]";
}
        
// BraleTor.Usage.
public sealed class Usage
{
    [System.Text.Json.Serialization.JsonPropertyName("asOf")] public string AsOf { get; }
    /// <summary>
    /// Period and Counters are nested objects stored by reference without null checks. AsOf stays
    /// an unparsed string.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("period")] public BraleTor.UsagePeriod Period { get; }
    [System.Text.Json.Serialization.JsonPropertyName("counters")] public BraleTor.UsageCounters Counters { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public Usage(string asOf, BraleTor.UsagePeriod period, BraleTor.UsageCounters counters)
    {
        AsOf = asOf;
        Period = period;
        Counters = counters;
    }

    public override string ToString() => "BraleTor.Usage [redacted]";
}
        
// BraleTor.UsageCounter.
public sealed class UsageCounter
{
    [System.Text.Json.Serialization.JsonPropertyName("used")] public long Used { get; }
    [System.Text.Json.Serialization.JsonPropertyName("limit")] public long Limit { get; }
    /// <summary>
    /// Remaining is stored as sent, not computed. With used 7 and limit 10, remaining is 3 only if
    /// the JSON says so, and nothing enforces remaining = limit - used or used &lt;= limit.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("remaining")] public long Remaining { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public UsageCounter(long used, long limit, long remaining)
    {
        Used = used;
        Limit = limit;
        Remaining = remaining;
    }

    public override string ToString() => "BraleTor.UsageCounter [redacted]";
}
        
// BraleTor.UsageCounters.
public sealed class UsageCounters
{
    /// <summary>
    /// Each of the eight counters is a separate UsageCounter. Because every parameter maps to its
    /// property by name, the order of keys in the JSON does not matter.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("monthlyBookingCreates")] public BraleTor.UsageCounter MonthlyBookingCreates { get; }
    [System.Text.Json.Serialization.JsonPropertyName("catalogObjects")] public BraleTor.UsageCounter CatalogObjects { get; }
    [System.Text.Json.Serialization.JsonPropertyName("bookingRecords")] public BraleTor.UsageCounter BookingRecords { get; }
    [System.Text.Json.Serialization.JsonPropertyName("committedEvents")] public BraleTor.UsageCounter CommittedEvents { get; }
    [System.Text.Json.Serialization.JsonPropertyName("webhookSubscriptions")] public BraleTor.UsageCounter WebhookSubscriptions { get; }
    [System.Text.Json.Serialization.JsonPropertyName("webhookDeliveries")] public BraleTor.UsageCounter WebhookDeliveries { get; }
    [System.Text.Json.Serialization.JsonPropertyName("liveReplays")] public BraleTor.UsageCounter LiveReplays { get; }
    [System.Text.Json.Serialization.JsonPropertyName("customerRecords")] public BraleTor.UsageCounter CustomerRecords { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public UsageCounters(BraleTor.UsageCounter monthlyBookingCreates, BraleTor.UsageCounter catalogObjects, BraleTor.UsageCounter bookingRecords, BraleTor.UsageCounter committedEvents, BraleTor.UsageCounter webhookSubscriptions, BraleTor.UsageCounter webhookDeliveries, BraleTor.UsageCounter liveReplays, BraleTor.UsageCounter customerRecords)
    {
        MonthlyBookingCreates = monthlyBookingCreates;
        CatalogObjects = catalogObjects;
        BookingRecords = bookingRecords;
        CommittedEvents = committedEvents;
        WebhookSubscriptions = webhookSubscriptions;
        WebhookDeliveries = webhookDeliveries;
        LiveReplays = liveReplays;
        CustomerRecords = customerRecords;
    }

    public override string ToString() => "BraleTor.UsageCounters [redacted]";
}
        
// BraleTor.UsagePeriod.
public sealed class UsagePeriod
{
    [System.Text.Json.Serialization.JsonPropertyName("start")] public string Start { get; }
    /// <summary>
    /// Start and End are neither parsed nor ordered, so an End that comes before Start is accepted.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("end")] public string End { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public UsagePeriod(string start, string end)
    {
        Start = start;
        End = end;
    }

    public override string ToString() => "BraleTor.UsagePeriod [redacted]";
}
        
// BraleTor.Webhook.
public sealed class Webhook
{
    [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; }
    /// <summary>
    /// Url is stored as given. It is not parsed as a URI and its scheme is not checked.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("url")] public string Url { get; }
    [System.Text.Json.Serialization.JsonPropertyName("enabled")] public bool Enabled { get; }
    [System.Text.Json.Serialization.JsonPropertyName("createdAt")] public string CreatedAt { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public Webhook(string id, string url, bool enabled, string createdAt)
    {
        Id = id;
        Url = url;
        Enabled = enabled;
        CreatedAt = createdAt;
    }

    public override string ToString() => "BraleTor.Webhook [redacted]";
}
        
// BraleTor.WebhookCreate.
public sealed class WebhookCreate
{
    /// <summary>
    /// Url is the only field, and like Webhook.Url it is not checked.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("url")] public string Url { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public WebhookCreate(string url)
    {
        Url = url;
    }

    public override string ToString() => "BraleTor.WebhookCreate [redacted]";
}
        
// BraleTor.WebhookCreated.
public sealed class WebhookCreated
{
    /// <summary>
    /// This type has the same four fields as Webhook plus SigningSecret. The two classes share no
    /// base type, so a WebhookCreated cannot be used where a Webhook is expected.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; }
    [System.Text.Json.Serialization.JsonPropertyName("url")] public string Url { get; }
    [System.Text.Json.Serialization.JsonPropertyName("enabled")] public bool Enabled { get; }
    [System.Text.Json.Serialization.JsonPropertyName("createdAt")] public string CreatedAt { get; }
    /// <summary>
    /// The fixed ToString keeps SigningSecret out of string output. JSON serialization still writes
    /// it under "signingSecret", because the property is public.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("signingSecret")] public string SigningSecret { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public WebhookCreated(string id, string url, bool enabled, string createdAt, string signingSecret)
    {
        Id = id;
        Url = url;
        Enabled = enabled;
        CreatedAt = createdAt;
        SigningSecret = signingSecret;
    }

    public override string ToString() => "BraleTor.WebhookCreated [redacted]";
}
        
// BraleTor.WebhookDelivery.
public sealed class WebhookDelivery
{
    [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; }
    [System.Text.Json.Serialization.JsonPropertyName("subscriptionId")] public string SubscriptionId { get; }
    [System.Text.Json.Serialization.JsonPropertyName("eventId")] public string EventId { get; }
    [System.Text.Json.Serialization.JsonPropertyName("state")] public string State { get; }
    [System.Text.Json.Serialization.JsonPropertyName("createdAt")] public string CreatedAt { get; }
    [System.Text.Json.Serialization.JsonPropertyName("attempts")] public long Attempts { get; }
    /// <summary>
    /// Attempts and MaxAttempts are independent longs. Nothing keeps attempts &lt;= maxAttempts, so
    /// attempts 6 with maxAttempts 5 is stored as is.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("maxAttempts")] public long MaxAttempts { get; }
    [System.Text.Json.Serialization.JsonPropertyName("nextAttemptAt")] public string NextAttemptAt { get; }
    /// <summary>
    /// NextAttemptAt is non-nullable, but this field and the three after it are nullable. Null here
    /// means the JSON held null or, by default, left the field out.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("leaseExpiresAt")] public System.String? LeaseExpiresAt { get; }
    [System.Text.Json.Serialization.JsonPropertyName("lastAttemptAt")] public System.String? LastAttemptAt { get; }
    [System.Text.Json.Serialization.JsonPropertyName("lastOutcome")] public System.String? LastOutcome { get; }
    /// <summary>
    /// The status is a nullable long, so a missing value stays null rather than becoming 0, and the
    /// two cases can be told apart.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("lastHttpStatus")] public long? LastHttpStatus { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public WebhookDelivery(string id, string subscriptionId, string eventId, string state, string createdAt, long attempts, long maxAttempts, string nextAttemptAt, string? leaseExpiresAt, string? lastAttemptAt, string? lastOutcome, long? lastHttpStatus)
    {
        Id = id;
        SubscriptionId = subscriptionId;
        EventId = eventId;
        State = state;
        CreatedAt = createdAt;
        Attempts = attempts;
        MaxAttempts = maxAttempts;
        NextAttemptAt = nextAttemptAt;
        LeaseExpiresAt = leaseExpiresAt;
        LastAttemptAt = lastAttemptAt;
        LastOutcome = lastOutcome;
        LastHttpStatus = lastHttpStatus;
    }

    public override string ToString() => "BraleTor.WebhookDelivery [redacted]";
}
        
// BraleTor.WebhookDeliveryPage.
public sealed class WebhookDeliveryPage
{
    /// <summary>
    /// The same null and copy rule as Events applies, so Items is never null after construction.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("items")] public System.Collections.Generic.IReadOnlyList<BraleTor.WebhookDelivery> Items { get; }
    [System.Text.Json.Serialization.JsonPropertyName("nextAfter")] public System.String? NextAfter { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public WebhookDeliveryPage(System.Collections.Generic.IReadOnlyList<BraleTor.WebhookDelivery> items, string? nextAfter)
    {
        Items = System.Array.AsReadOnly(System.Linq.Enumerable.ToArray(items ?? throw BraleTor.BraleTorException.Input("invalid_input")));
        NextAfter = nextAfter;
    }

    public override string ToString() => "BraleTor.WebhookDeliveryPage [redacted]";
}
        
// BraleTor.WebhookDisable.
public sealed class WebhookDisable
{
    /// <summary>
    /// With no properties, this type serializes to an empty JSON object. By default, any fields in
    /// incoming JSON are skipped, since nothing can receive them.
    /// </summary>
    [System.Text.Json.Serialization.JsonConstructor]
    public WebhookDisable()
    {
    }

    public override string ToString() => "BraleTor.WebhookDisable [redacted]";
}
        
// BraleTor.WebhookPage.
public sealed class WebhookPage
{
    /// <summary>
    /// The same null and copy rule as Events applies, so Items is never null after construction.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("items")] public System.Collections.Generic.IReadOnlyList<BraleTor.Webhook> Items { get; }
    [System.Text.Json.Serialization.JsonPropertyName("nextAfter")] public System.String? NextAfter { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public WebhookPage(System.Collections.Generic.IReadOnlyList<BraleTor.Webhook> items, string? nextAfter)
    {
        Items = System.Array.AsReadOnly(System.Linq.Enumerable.ToArray(items ?? throw BraleTor.BraleTorException.Input("invalid_input")));
        NextAfter = nextAfter;
    }

    public override string ToString() => "BraleTor.WebhookPage [redacted]";
}
        
// BraleTor.HoursWindow.
public sealed class HoursWindow
{
    /// <summary>
    /// Weekday takes any long, with no range check.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("weekday")] public long Weekday { get; }
    [System.Text.Json.Serialization.JsonPropertyName("start")] public string Start { get; }
    /// <summary>
    /// Start and End are unparsed strings, so a window whose End is not after its Start is still
    /// accepted.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("end")] public string End { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public HoursWindow(long weekday, string start, string end)
    {
        Weekday = weekday;
        Start = start;
        End = end;
    }

    public override string ToString() => "BraleTor.HoursWindow [redacted]";
}
        
// BraleTor.Slot.
public sealed class Slot
{
    [System.Text.Json.Serialization.JsonPropertyName("start")] public string Start { get; }
    [System.Text.Json.Serialization.JsonPropertyName("end")] public string End { get; }
    /// <summary>
    /// RemainingCapacity is stored as sent. Nothing here ties it to Resource.Capacity or keeps it
    /// from going negative.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("remainingCapacity")] public long RemainingCapacity { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public Slot(string start, string end, long remainingCapacity)
    {
        Start = start;
        End = end;
        RemainingCapacity = remainingCapacity;
    }

    public override string ToString() => "BraleTor.Slot [redacted]";
}
        
// BraleTor.BookingEvent.
public sealed class BookingEvent
{
    [System.Text.Json.Serialization.JsonPropertyName("id")] public string Id { get; }
    /// <summary>
    /// Sequence is a long, like Events.NextAfter. The constructor does not check ordering across
    /// events or that each Sequence is unique within one Events list.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("sequence")] public long Sequence { get; }
    /// <summary>
    /// Type is free text and is not checked against any set of event kinds.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("type")] public string Type { get; }
    [System.Text.Json.Serialization.JsonPropertyName("bookingId")] public string BookingId { get; }
    [System.Text.Json.Serialization.JsonPropertyName("occurredAt")] public string OccurredAt { get; }

    [System.Text.Json.Serialization.JsonConstructor]
    public BookingEvent(string id, long sequence, string type, string bookingId, string occurredAt)
    {
        Id = id;
        Sequence = sequence;
        Type = type;
        BookingId = bookingId;
        OccurredAt = occurredAt;
    }

    public override string ToString() => "BraleTor.BookingEvent [redacted]";
}
