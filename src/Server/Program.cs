/*
 * Registers the controllers, SignalR and a SQLite AutoservisContext read from the Autoservis
 * connection string, then creates the database before serving requests. After that it serves the
 * Blazor client files, the API and the hubs, and returns index.html for every other path.
 */
using AutoservisSystem.Server.Data;
using AutoservisSystem.Server.Hubs;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddSignalR();
builder.Services.AddDbContext<AutoservisContext>((services, options) =>
    options.UseSqlite(services.GetRequiredService<IConfiguration>().GetConnectionString("Autoservis")));

var app = builder.Build();

// The context is scoped, so it is resolved in a scope of its own. EnsureCreated builds the tables
// and seed rows only when the database does not exist yet.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<AutoservisContext>().Database.EnsureCreated();
}

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseRouting();

app.MapControllers();
// The pages connect to one hub under five names; a message sent on any of them reaches them all.
foreach (var path in new[] { "/CustomerHub", "/CarHub", "/OrderHub", "/DashboardHub", "/CalendarHub" })
{
    app.MapHub<NotificationHub>(path);
}
app.MapFallbackToFile("index.html");

app.Run();

public partial class Program { }
