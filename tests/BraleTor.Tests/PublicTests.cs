/*
 * Drives the public booking client end to end. Each test opens a fresh workspace with one offering
 * in Europe/Berlin, reads that workspace's booking page id and builds a PublicBookingClient for
 * it. Bookings go through the Book helper, which sends a new idempotency key on every call and a
 * new contact token unless one is passed in. The booking token is what ties later get, reschedule
 * and cancel calls to a booking. Other tests check what the workspace side sees, paused pages,
 * contact-token consistency and a prepared intent that round-trips through a private file.
 */
using BraleTor;
using Xunit;

namespace BraleTor.Tests;

/// <summary>PublicBookingClient jobs and the private-file intent flow against the API stand-in.</summary>
public class PublicTests {
    /// <summary>
    /// Carries what each test needs: the workspace for admin-side checks, the page-scoped public
    /// client, the offering to book and the page id the client was built for.
    /// </summary>
    sealed record Page(WorkspaceClient Workspace, PublicBookingClient Client, Offering Offering, string PageId);
    static async Task<Page> Open() {
        // The page id is read from this workspace, so the public client targets this workspace's
        // page and its one offering.
        var w = H.Workspace(); var o = await H.Catalog(w, zone: "Europe/Berlin"); var pageId = (await w.GetBookingPageAsync()).PageId;
        return new(w, new PublicBookingClient(pageId, new ClientOptions(H.Url)), o, pageId);
    }
    /// <summary>
    /// Nine is H.Monday plus eight hours, which the Availability test lists as the 08:00 slot, the
    /// first bookable start.
    /// </summary>
    static readonly DateTime Nine = H.Monday.AddHours(8);
    /// <summary>
    /// Each call draws a fresh idempotency key, so repeated calls are separate bookings rather than
    /// replays. The contact token is reused only when the caller passes one, and the start defaults
    /// to Nine.
    /// </summary>
    static Task<PublicBooking> Book(Page p, string token, string contactToken = null, string name = "Ann", DateTime? at = null) =>
        p.Client.BookAsync(new PublicBookingInput(p.Offering.Id, H.At(at ?? Nine), new CustomerInput(name, "ann@example.com")), Secrets.NewIdempotencyKey(), token, contactToken ?? Secrets.NewContactToken());

    [Fact]
    public async Task PageAndOfferings() {
        var p = await Open();
        var page = await p.Client.GetPageAsync();
        Assert.Equal((p.PageId, "test"), (page.Id, page.Environment));
        var offering = (await p.Client.ListOfferingsAsync(null, 10)).Items.Single();
        Assert.Equal((p.Offering.Id, "Europe/Berlin"), (offering.Id, offering.TimeZone));
    }

    [Fact]
    public async Task Availability() {
        var p = await Open();
        // Start[11..16] takes characters 11 to 15 of a yyyy-MM-ddTHH:mm timestamp, which are
        // HH:mm.
        Assert.Equal(["08:00", "09:00", "10:00"], (await p.Client.AvailabilityAsync(p.Offering.Id, H.At(H.Monday), H.At(H.Monday.AddDays(1)))).Slots.Select(s => s.Start[11..16]));
    }

    [Fact]
    public async Task BookGetRescheduleCancel() {
        var p = await Open(); var token = Secrets.NewBookingToken();
        var b = await Book(p, token);
        // A public booking echoes the page it was made on and whether that page is enabled.
        Assert.Equal((p.PageId, true), (b.Page.Id, b.PageEnabled));
        Assert.Equal(b.Start, (await p.Client.GetBookingAsync(b.Id, token)).Start);
        // Reschedule sends the booking's current start with the new one, here moving 08:00 to
        // 09:00.
        var moved = await p.Client.RescheduleAsync(b.Id, new RescheduleInput(b.Start, H.At(Nine.AddHours(1))), Secrets.NewIdempotencyKey(), token);
        Assert.Equal(H.At(Nine.AddHours(1)), moved.Start);
        Assert.Equal("cancelled", (await p.Client.CancelAsync(b.Id, Secrets.NewIdempotencyKey(), token)).Status);
    }

    [Fact]
    public async Task AnotherBookingTokenFindsNothing() {
        var p = await Open(); var b = await Book(p, Secrets.NewBookingToken());
        // A booking can be read only with the token it was booked with; any other token gets
        // not_found, the same as an unknown id.
        Assert.Equal("not_found", await H.Code(() => p.Client.GetBookingAsync(b.Id, Secrets.NewBookingToken())));
    }

    [Fact]
    public async Task DisabledPageIsPaused() {
        // Disabling the page from the workspace side makes public booking fail with
        // booking_page_paused.
        var p = await Open(); await p.Workspace.ReplaceBookingPageAsync(new BookingPageInput("Closed", false));
        Assert.Equal("booking_page_paused", await H.Code(() => Book(p, Secrets.NewBookingToken())));
    }

    [Fact]
    public async Task ContactTokenKeepsItsDetails() {
        var p = await Open(); var contact = Secrets.NewContactToken();
        await Book(p, Secrets.NewBookingToken(), contact);
        // A later hour is used so the 08:00 slot already being taken cannot be the cause; the
        // refusal comes from reusing the contact token with a different name.
        Assert.Equal("contact_changed", await H.Code(() => Book(p, Secrets.NewBookingToken(), contact, "Someone else", Nine.AddHours(1))));
    }

    [Fact]
    public async Task PageBookingShowsInTheWorkspaceWithItsCustomer() {
        var p = await Open(); var b = await Book(p, Secrets.NewBookingToken());
        // The public booking shows up in the workspace list, linked to a customer built from the
        // booking's customer input.
        var seen = (await p.Workspace.ListBookingsAsync(null, 10)).Items.Single();
        Assert.Equal(b.Id, seen.Id);
        Assert.Equal("Ann", (await p.Workspace.GetCustomerAsync(seen.CustomerId)).DisplayName);
    }

    [Fact]
    public async Task IntentSavedToAPrivateFileBooksOnce() {
        var p = await Open(); var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "intent.json");
        // PrepareBook builds the request without sending it; the intent holds the idempotency key
        // and tokens, so every later execution repeats the same request.
        var intent = p.Client.PrepareBook(new PublicBookingInput(p.Offering.Id, H.At(Nine), new CustomerInput("Ann")), Secrets.NewIdempotencyKey(), Secrets.NewBookingToken(), Secrets.NewContactToken());
        PrivateFiles.WriteNew(path, intent.ExportPrivate());
        // A new client on the same page shows the loaded intent does not depend on the client that
        // prepared it.
        using var fresh = new PublicBookingClient(p.PageId, new ClientOptions(H.Url));
        var loaded = RequestIntent.ImportPrivate(PrivateFiles.Read(path));
        // Both executions reuse the intent's idempotency key, so they return the same booking id
        // and leave a single booking.
        Assert.Equal((await fresh.ExecuteAsync(loaded)).Id, (await fresh.ExecuteAsync(loaded)).Id);
        Assert.Single((await p.Workspace.ListBookingsAsync(null, 10)).Items);
        // Executing the intent through a client on a random page id fails with
        // intent_scope_mismatch, tying the intent to the page it was prepared for.
        using var other = new PublicBookingClient(H.Id(), new ClientOptions(H.Url));
        Assert.Equal("intent_scope_mismatch", await H.Code(() => other.ExecuteAsync(loaded)));
    }
}
