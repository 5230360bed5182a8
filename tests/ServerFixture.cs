/*
 * Starts a card server on its own newly created PostgreSQL database, which the collection named
 * "server" shares across its test classes. Parallel test runs are turned off for the whole
 * assembly.
 */
using System;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Presentation;
using Brarovo.Card.Presentation.Host;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Card.Tests
{
    /// <summary>
    /// A card server composed by the host on a fresh database (CARD_TEST_DB names the server's
    /// maintenance database; scripts/test.sh starts a throwaway PostgreSQL for it).
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Random starting port, raised by one for every fixture so that servers in one test
        /// process get different addresses.
        /// </summary>
        private static int port = new Random().Next(20000, 40000);

        public ServerFixture()
            : this(ServerType.MAIN)
        {
        }

        protected ServerFixture(ServerType serverType)
        {
            // Connection to the PostgreSQL server's maintenance database, used only to create the
            // test database, with a local default when the variable is unset.
            string admin = Environment.GetEnvironmentVariable("CARD_TEST_DB")
                           ?? "Host=127.0.0.1;Port=55432;Database=card;Username=card;Password=card";
            // A GUID without dashes gives a new, valid database name for every fixture.
            string database = "card_test_" + Guid.NewGuid().ToString("N");
            // Enlist=false keeps the connection out of any ambient transaction, which a create
            // database statement cannot run inside.
            using (var connection = new NpgsqlConnection(admin + ";Enlist=false"))
            {
                connection.Open();
                using (var command = new NpgsqlCommand("create database " + database, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            // Same server and credentials as the admin connection, with only the database replaced
            // by the new one.
            Server = new CardServer(new ServerSettings
                                    {
                                        BaseAddress = string.Format("http://127.0.0.1:{0}/CardService/", port++),
                                        ConnectionString = new NpgsqlConnectionStringBuilder(admin) { Database = database }.ToString(),
                                        ServerType = serverType,
                                        ImportDataPartSize = 3
                                    });
            Service = Server.CreateCardService();
        }

        public CardServer Server { get; private set; }

        public CardService Service { get; private set; }

        /// <summary>
        /// Disposes the server.
        /// </summary>
        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Ties the collection name to one ServerFixture that every class marked with this collection
    /// shares.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
