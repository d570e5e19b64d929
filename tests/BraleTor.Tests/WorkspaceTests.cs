/*
 * Exercises the workspace client: each test builds its own workspace with H.Workspace and expects
 * it to start empty, as the Single and count assertions show. Most tests create a resource and
 * offering through H.Catalog before booking. Tests cover catalog edits with search and cursor
 * paging, opening hours, availability across durations and time zones, the booking lifecycle, the
 * events feed, webhooks, usage counters, customer erasure, pruning, booking page settings, and the
 * idempotency, capacity, version and credential refusals. Refusals are checked by comparing the
 * code string H.Code yields for a failing call.
 */
using BraleTor;
using Xunit;

namespace BraleTor.Tests;

/// <summary>WorkspaceClient jobs against the API stand-in of stubs/BraleTorServer.</summary>
public class WorkspaceTests {
    [Fact]
    public async Task Resources() {
        using var w = H.Workspace();
        var a = await w.CreateResourceAsync(new ResourceInput("Alpha room", "UTC", 2));
        await w.CreateResourceAsync(new ResourceInput("Beta room", "UTC", 1)); await w.CreateResourceAsync(new ResourceInput("Desk", "UTC", 1));
        // The filter ROOM is expected to match both room names but not Desk, so search ignores
        // case.
        Assert.Equal(2, (await w.ListResourcesAsync(null, 10, "ROOM")).Items.Count);
        // Three resources read two per page: NextAfter is the id of the first page's last item,
        // and the second page holds the one remaining item with no cursor.
        var first = await w.ListResourcesAsync(null, 2, null); var rest = await w.ListResourcesAsync(first.NextAfter, 2, null);
        Assert.Equal(first.Items[1].Id, first.NextAfter); Assert.Single(rest.Items); Assert.Null(rest.NextAfter);
        Assert.Equal("Alpha room", (await w.GetResourceAsync(a.Id)).Name);
        // Replace returns the updated resource, here with its time zone changed.
        Assert.Equal("Europe/Paris", (await w.ReplaceResourceAsync(a.Id, new ResourceInput("Alpha", "Europe/Paris", 3))).TimeZone);
        Assert.True((await w.ArchiveResourceAsync(a.Id)).Archived);
    }

    [Fact]
    public async Task OpeningHours() {
        using var w = H.Workspace(); var r = await w.CreateResourceAsync(new ResourceInput("Room", "UTC", 1));
        // Two windows on weekday 1 leave a gap from 12:00 to 13:00; 24:00 is accepted as an end
        // time and read back unchanged, in the order given.
        await w.ReplaceHoursAsync(r.Id, new Hours([new HoursWindow(1, "09:00", "12:00"), new HoursWindow(1, "13:00", "24:00")]));
        Assert.Equal(["1 09:00-12:00", "1 13:00-24:00"], (await w.GetHoursAsync(r.Id)).Windows.Select(x => $"{x.Weekday} {x.Start}-{x.End}"));
    }

    [Fact]
    public async Task Offerings() {
        using var w = H.Workspace(); var o = await H.Catalog(w);
        // The search term is expected to return exactly the one offering H.Catalog made.
        Assert.Equal(o.Id, (await w.ListOfferingsAsync(null, 10, "sess")).Items.Single().Id);
        // Sixty minutes is the duration H.Catalog gives when no minutes argument is passed.
        Assert.Equal(60, (await w.GetOfferingAsync(o.Id)).DurationMinutes);
        Assert.Equal(30, (await w.ReplaceOfferingAsync(o.Id, new OfferingInput("Short", o.ResourceId, 30))).DurationMinutes);
        Assert.True((await w.ArchiveOfferingAsync(o.Id)).Archived);
    }

    [Fact]
    public async Task AvailabilityFollowsHoursDurationAndTimeZone() {
        using var w = H.Workspace();
        // With 45-minute slots in 09:00 to 11:15 UTC, the slots are 09:00, 09:45 and 10:30, and
        // the last ends exactly at 11:15, so every slot fits inside the window.
        var utc = await H.Catalog(w, minutes: 45, start: "09:00", end: "11:15");
        // New York hours of 09:00 to 11:00 with 60-minute slots are expected at 14:00 and 15:00, a
        // five-hour shift on this Monday, each with capacity 1 left.
        var york = await H.Catalog(w, zone: "America/New_York", start: "09:00", end: "11:00");
        var slots = await w.AvailabilityAsync(utc.Id, H.At(H.Monday), H.At(H.Monday.AddDays(1)));
        Assert.Equal(["09:00", "09:45", "10:30"], slots.Slots.Select(s => s.Start[11..16]));
        Assert.Equal(["14:00 15:00 1", "15:00 16:00 1"], (await w.AvailabilityAsync(york.Id, H.At(H.Monday), H.At(H.Monday.AddDays(1)))).Slots.Select(s => $"{s.Start[11..16]} {s.End[11..16]} {s.RemainingCapacity}"));
    }

    [Fact]
    public async Task Bookings() {
        using var w = H.Workspace(); var o = await H.Catalog(w);
        // A 09:00 booking on the 60-minute offering ends at 10:00.
        var b = await H.Book(w, o, H.Monday.AddHours(9));
        Assert.Equal(H.At(H.Monday.AddHours(10)), b.End);
        Assert.Equal(b.Id, (await w.ListBookingsAsync(null, 10)).Items.Single().Id);
        Assert.Equal("confirmed", (await w.GetBookingAsync(b.Id)).Status);
        // Reschedule needs the booking's current start as the expected value.
        var moved = await w.RescheduleBookingAsync(b.Id, new RescheduleInput(b.Start, H.At(H.Monday.AddHours(11))), Secrets.NewIdempotencyKey());
        Assert.Equal(H.At(H.Monday.AddHours(11)), moved.Start);
        Assert.Equal("cancelled", (await w.CancelAsync(b.Id, Secrets.NewIdempotencyKey())).Status);
        // After the cancel, the 11:00 slot shows remaining capacity 1 again, so a cancelled
        // booking frees its slot.
        Assert.Equal(1, (await w.AvailabilityAsync(o.Id, H.At(H.Monday), H.At(H.Monday.AddDays(1)))).Slots.Single(s => s.Start == moved.Start).RemainingCapacity);
    }

    [Fact]
    public async Task EventsFeedPagesByCursor() {
        using var w = H.Workspace(); var o = await H.Catalog(w);
        var b = await H.Book(w, o, H.Monday.AddHours(9));
        await w.RescheduleBookingAsync(b.Id, new RescheduleInput(b.Start, H.At(H.Monday.AddHours(10))), Secrets.NewIdempotencyKey());
        await w.CancelAsync(b.Id, Secrets.NewIdempotencyKey());
        // Three events read two per page from cursor 0: NextAfter is 2 after the first page and 3
        // after the second, and HighWater is 3, the latest event.
        var first = await w.EventsAsync(0, 2); var rest = await w.EventsAsync(first.NextAfter, 2);
        Assert.Equal(["booking.created", "booking.rescheduled", "booking.cancelled"], first.Items.Concat(rest.Items).Select(e => e.Type));
        Assert.Equal([2L, 3L, 3L], new[] { first.NextAfter, rest.NextAfter, rest.HighWater });
        // Events on the second page carry the id of the booking they describe.
        Assert.All(rest.Items, e => Assert.Equal(b.Id, e.BookingId));
    }

    [Fact]
    public async Task WebhooksRecordDeliveriesWhileEnabled() {
        using var w = H.Workspace(); var o = await H.Catalog(w);
        var hook = await w.CreateWebhookAsync(new WebhookCreate("https://hooks.example.com/braletor"));
        Assert.Equal(43, hook.SigningSecret.Length);
        // The same URL over http instead of https is refused with invalid_webhook_url.
        Assert.Equal("invalid_webhook_url", await H.Code(() => w.CreateWebhookAsync(new WebhookCreate("http://hooks.example.com/braletor"))));
        Assert.Equal(hook.Id, (await w.ListWebhooksAsync(null, 10)).Items.Single().Id);
        await H.Book(w, o, H.Monday.AddHours(9));
        var event1 = (await w.EventsAsync(0, 10)).Items.Single();
        var delivery = (await w.ListWebhookDeliveriesAsync(hook.Id, null, 10)).Items.Single();
        // The single booking event yields one pending delivery with no attempts yet.
        Assert.Equal((event1.Id, "pending", 0L), (delivery.EventId, delivery.State, delivery.Attempts));
        Assert.False((await w.DisableWebhookAsync(hook.Id)).Enabled);
        await H.Book(w, o, H.Monday.AddHours(10));
        // Once the hook is disabled, the second booking adds no delivery, so the count stays at
        // one.
        Assert.Single((await w.ListWebhookDeliveriesAsync(hook.Id, null, 10)).Items);
    }

    [Fact]
    public async Task UsageCountsWhatWasCreated() {
        using var w = H.Workspace(); var o = await H.Catalog(w);
        await H.Book(w, o, H.Monday.AddHours(9)); await w.CreateCustomerAsync(new CustomerInput("Ann"));
        var c = (await w.GetUsageAsync()).Counters;
        // Expected counts: two catalog objects from H.Catalog, then one each for booking records,
        // monthly creates, committed events, live replays and customer records.
        Assert.Equal([2L, 1L, 1L, 1L, 1L, 1L], new[] { c.CatalogObjects.Used, c.BookingRecords.Used, c.MonthlyBookingCreates.Used, c.CommittedEvents.Used, c.LiveReplays.Used, c.CustomerRecords.Used });
        // Remaining is Limit minus Used, here Limit minus 2.
        Assert.Equal(c.CatalogObjects.Limit - 2, c.CatalogObjects.Remaining);
    }

    [Fact]
    public async Task Customers() {
        using var w = H.Workspace();
        var ann = await w.CreateCustomerAsync(new CustomerInput("Ann Lee", "ann@example.com", "+100"));
        await w.CreateCustomerAsync(new CustomerInput("Bob"));
        // Search for lee matches only Ann Lee, ignoring case.
        Assert.Equal(ann.Id, (await w.ListCustomersAsync(null, 10, "lee")).Items.Single().Id);
        Assert.Equal("ann@example.com", (await w.GetCustomerAsync(ann.Id)).Email);
        Assert.Equal("Ann Park", (await w.ReplaceCustomerAsync(ann.Id, new CustomerInput("Ann Park", "ann@example.com"))).DisplayName);
        Assert.True((await w.ArchiveCustomerAsync(ann.Id)).Archived);
        // Erasing an archived customer keeps the record readable with Erased set but clears email
        // and phone to null.
        Assert.True((await w.EraseCustomerAsync(ann.Id)).Erased);
        var erased = await w.GetCustomerAsync(ann.Id);
        Assert.Equal((null, null, true), (erased.Email, erased.Phone, erased.Erased));
    }

    [Fact]
    public async Task MaintenancePrunesOldHistoryAndReplays() {
        using var w = H.Workspace(); var o = await H.Catalog(w);
        // old starts 40 days before today at 09:00 and recent on H.Monday; pruning bookings with a
        // limit of 10 is expected to delete only old, with nothing left over.
        var old = await H.Book(w, o, DateTime.UtcNow.Date.AddDays(-40).AddHours(9)); var recent = await H.Book(w, o, H.Monday.AddHours(9));
        var pruned = await w.PruneHistoryAsync(new HistoryPruneInput("bookings", 10));
        Assert.Equal((1L, false), (pruned.Deleted, pruned.HasMore));
        Assert.Equal(recent.Id, (await w.ListBookingsAsync(null, 10)).Items.Single().Id);
        // Pruning events deletes nothing in this setup.
        Assert.Equal(0, (await w.PruneHistoryAsync(new HistoryPruneInput("events", 10))).Deleted);
        var replays = await w.PruneExpiredReplaysAsync(new MaintenanceInput(10));
        // No replays are deleted, and HasMore false means no further batch is pending.
        Assert.Equal((0L, false), (replays.Deleted, replays.HasMore));
    }

    [Fact]
    public async Task BookingPageSettings() {
        using var w = H.Workspace();
        // A fresh workspace's booking page starts enabled.
        Assert.True((await w.GetBookingPageAsync()).Enabled);
        await w.ReplaceBookingPageAsync(new BookingPageInput("Spring clinic", false));
        var page = await w.GetBookingPageAsync();
        Assert.Equal(("Spring clinic", false), (page.Title, page.Enabled));
    }

    [Fact]
    public async Task ReplayedIntentBooksOnce() {
        using var w = H.Workspace(); var o = await H.Catalog(w);
        var intent = w.PrepareBook(new BookingInput(o.Id, H.At(H.Monday.AddHours(9))), Secrets.NewIdempotencyKey());
        // Running the same prepared intent twice returns the same booking id and leaves a single
        // booking.
        Assert.Equal((await w.ExecuteAsync(intent)).Id, (await w.ExecuteAsync(intent)).Id);
        Assert.Single((await w.ListBookingsAsync(null, 10)).Items);
    }

    [Fact]
    public async Task SameKeyWithAnotherBodyIsRefused() {
        using var w = H.Workspace(); var o = await H.Catalog(w); var key = Secrets.NewIdempotencyKey();
        await w.BookAsync(new BookingInput(o.Id, H.At(H.Monday.AddHours(9))), key);
        // Reusing the key with a different start is refused with idempotency_mismatch instead of
        // replaying the first result.
        Assert.Equal("idempotency_mismatch", await H.Code(() => w.BookAsync(new BookingInput(o.Id, H.At(H.Monday.AddHours(10))), key)));
    }

    [Fact]
    public async Task FullSlotIsRefused() {
        using var w = H.Workspace(); var o = await H.Catalog(w);
        await H.Book(w, o, H.Monday.AddHours(9));
        // A second booking of the same 09:00 slot is refused because the offering's capacity of
        // one is already used.
        Assert.Equal("capacity_exceeded", await H.Code(() => H.Book(w, o, H.Monday.AddHours(9))));
    }

    [Fact]
    public async Task RescheduleNeedsTheCurrentStart() {
        using var w = H.Workspace(); var o = await H.Catalog(w); var b = await H.Book(w, o, H.Monday.AddHours(9));
        // The expected start of 10:00 does not match the booking's actual 09:00, so the reschedule
        // fails with version_conflict.
        Assert.Equal("version_conflict", await H.Code(() => w.RescheduleBookingAsync(b.Id, new RescheduleInput(H.At(H.Monday.AddHours(10)), H.At(H.Monday.AddHours(11))), Secrets.NewIdempotencyKey())));
    }

    [Fact]
    public async Task WrongCredentialIsUnauthorized() {
        // A booking token given as the workspace credential is rejected as unauthorized.
        using var w = H.Workspace(credential: Secrets.NewBookingToken());
        Assert.Equal("unauthorized", await H.Code(() => w.GetUsageAsync()));
    }

    [Fact]
    public async Task UnknownIdIsNotFound() {
        using var w = H.Workspace();
        // A random id that was never created gives not_found.
        Assert.Equal("not_found", await H.Code(() => w.GetResourceAsync(H.Id())));
    }
}
