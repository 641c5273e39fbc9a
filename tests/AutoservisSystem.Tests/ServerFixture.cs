/*
 * Starts the application's real HTTP server on a loopback port, with its connection string pointed
 * at a fresh SQLite file. The fixture is created once for the "server" collection and disposed
 * after that collection's tests run.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Xunit;

namespace AutoservisSystem.Tests
{
    /// <summary>
    /// The real server on a free loopback port, with a database file of its own.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// A new GUID in the name gives each fixture instance its own database file.
        /// </summary>
        private readonly string databaseFile =
            Path.Combine(Path.GetTempPath(), "autoservis-tests-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly WebApplicationFactory<Program> factory;

        public Uri BaseAddress { get; }
        public HttpClient Api { get; }

        public ServerFixture()
        {
            factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
                builder.UseSetting("ConnectionStrings:Autoservis", "Data Source=" + databaseFile));
            // Port 0 lets the operating system pick a free port, so BaseAddress is only read after
            // StartServer.
            factory.UseKestrel(options => options.Listen(IPAddress.Loopback, 0));
            factory.StartServer();
            BaseAddress = factory.ClientOptions.BaseAddress;
            Api = new HttpClient { BaseAddress = BaseAddress };
        }

        public void Dispose()
        {
            Api.Dispose();
            factory.Dispose();
            // Pooled SQLite connections can keep the file open, so the pools are cleared before
            // the file is deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(databaseFile);
        }
    }

    /// <summary>
    /// Test classes marked with this collection name share one ServerFixture instance.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
