// Quickstart: sets up a bookable offering in a workspace, then books its first free slot on the
// workspace's public booking page through an intent saved to a private file.
// Usage: dotnet run --project examples/Quickstart -- [baseUrl] [credentialFile] [workspaceId]
using System.Security.Cryptography;
using BraleTor;
using Environment = BraleTor.Environment;

var options = new ClientOptions(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
var credential = PrivateFiles.Credential(args.Length > 1 ? args[1] : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".braletor", "credential"));
var workspaceId = args.Length > 2 ? args[2] : Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
using var workspace = new WorkspaceClient(workspaceId, Environment.Test, credential, options);

var resource = await workspace.CreateResourceAsync(new ResourceInput("Studio", "Europe/Berlin", 1));
await workspace.ReplaceHoursAsync(resource.Id, new Hours(Enumerable.Range(1, 5).Select(day => new HoursWindow(day, "09:00", "17:00")).ToList()));
var offering = await workspace.CreateOfferingAsync(new OfferingInput("Consultation", resource.Id, 30));

using var page = new PublicBookingClient((await workspace.GetBookingPageAsync()).PageId, options);
var from = DateTime.UtcNow.Date.AddDays(1);
var slot = (await page.AvailabilityAsync(offering.Id, At(from), At(from.AddDays(7)))).Slots.First(s => s.RemainingCapacity > 0);

// The intent holds the idempotency key: if the call fails midway, executing the saved file again books at most once.
var intent = page.PrepareBook(new PublicBookingInput(offering.Id, slot.Start, new CustomerInput("Ada Example", "ada@example.com")), Secrets.NewIdempotencyKey(), Secrets.NewBookingToken(), Secrets.NewContactToken());
var file = Path.Combine(Directory.CreateTempSubdirectory("braletor-").FullName, "book.intent");
PrivateFiles.WriteNew(file, intent.ExportPrivate());
var booking = await page.ExecuteAsync(RequestIntent.ImportPrivate(PrivateFiles.Read(file)));

Console.WriteLine($"booking {booking.Id}: {booking.Offering.Name}, {booking.Start} to {booking.End} ({booking.Offering.TimeZone}), {booking.Status}");
foreach (var e in (await workspace.EventsAsync(0, 100)).Items) Console.WriteLine($"event {e.Sequence} {e.Type} {e.BookingId} at {e.OccurredAt}");

static string At(DateTime t) => t.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
