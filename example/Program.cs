// One short example of a caller: wires DI, checks the branch PIN, signs in, prints the menu,
// saves a menu card, lists the cards and logs out.
// Usage: dotnet run --project example [pin] [login] [password]
using System.Security.Claims;
using Csla;
using GardeTro.DalPg;
using GardeTro.Library;
using GardeTro.Library.Security;
using Microsoft.Extensions.DependencyInjection;

// Positional arguments with defaults; ElementAtOrDefault gives null for a missing one, which the
// ?? replaces.
var pin = args.ElementAtOrDefault(0) ?? "1234";
var login = args.ElementAtOrDefault(1) ?? "admin";
var password = args.ElementAtOrDefault(2) ?? "Admin#2026";
// The GARDETRO_DB environment variable overrides the local connection string.
var connection = Environment.GetEnvironmentVariable("GARDETRO_DB")
    ?? "Host=localhost;Database=gardetro;Username=gardetro;Password=gardetro";

var services = new ServiceCollection();
services.AddCsla();
services.AddGardeTroPostgres(connection);
services.AddTransient<SessionManager>();
using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
var sp = scope.ServiceProvider;
var context = sp.GetRequiredService<ApplicationContext>();
var sessions = sp.GetRequiredService<SessionManager>();

// The same identity is passed to PinVerify and then to LoginUser.
var identity = new ClaimsIdentity();
var securityPin = await sessions.PinVerify(new SecurityPin(pin), identity);
Console.WriteLine($"PIN {securityPin.Verified}, branch {securityPin.BranchIdGuid}");

var credentials = sp.GetRequiredService<IDataPortal<Credentials>>().Create(login, password);
var signedIn = await sessions.LoginUser(credentials, securityPin, identity);
// The principal is the second element of LoginUser's result; the later data portal calls check
// permissions against this context's User.
context.User = (ClaimsPrincipal)signedIn[1];
Console.WriteLine($"Signed in as {context.User.Identity?.Name}: {context.User.Identity?.IsAuthenticated}");

foreach (var menu in await MenuList.GetMenuListAsync(sp.GetRequiredService<IDataPortal<MenuList>>()))
    Console.WriteLine($"  menu {menu.MenuId}: {menu.MenuTitle}");

var card = await MenuCardEdit.NewMenuCardAsync(1, sp.GetRequiredService<IDataPortal<MenuCardEdit>>());
// A time-based item code differs from run to run.
card.MenuItemCode = $"EX{DateTime.Now:HHmmss}";
card.MenuCardDescriptShort = "Example soup";
card.Price = 4.50m;
card.CreatedBy = login;
// SaveAsync returns the saved object, which replaces card so its new MenuCardId is printed.
card = await card.SaveAsync();
Console.WriteLine($"Saved menu card {card.MenuCardId}");

foreach (var item in await MenuCardList.GetMenuCardListAsync(1, sp.GetRequiredService<IDataPortal<MenuCardList>>()))
    Console.WriteLine($"  card {item.MenuCardId} {item.MenuItemCode} {item} {item.CurrencySymbol}{item.Price}");

Console.WriteLine($"Logged out: {await sessions.LogoutUser()}");
