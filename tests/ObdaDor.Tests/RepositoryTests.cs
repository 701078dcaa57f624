/*
 * Runs Repository against a fresh SQLite file per test. It covers the version-one migration and
 * its seed data, creating, updating, listing and deleting hosts and DB servers, and storing system
 * settings. CountServerModules reads the SERVER_MODULE table directly to check the rows the
 * repository writes as a side effect.
 */
using System;
using System.Linq;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.DAL;
using ObdaDor.Utils.Cache;
using Xunit;

namespace ObdaDor.Tests
{
    [Collection("Agent")]
    public class RepositoryTests
    {
        [Fact]
        public void NewDatabaseIsMigratedOnceAndKeepsItsVersion()
        {
            string db = TestAgent.UseNewDatabase();
            Repository repository = Repository.Instance;

            // The migration reports success when repeated on a database that already has it.
            Assert.True(repository.CreateDBVersionOneOfOne(Guid.Empty.ToString(), string.Empty));
            Assert.True(repository.CreateDBVersionOneOfOne(Guid.Empty.ToString(), string.Empty));
            // Once the account is known, every start runs its step again.
            TestAgent.Execute(db, "insert into SYSTEM_SETTING (key, value) values ('account_identifier', 'company')");
            Assert.True(repository.CreateDBVersionOneOfOne(Guid.Empty.ToString(), "company"));
            Assert.True(repository.CreateDBVersionOneOfOne(Guid.Empty.ToString(), "company"));

            Assert.Equal("1.0.0.0", repository.GetSystemSettings()["version"]);
            Assert.Equal(Enumerable.Range(1, 7), repository.GetSchedules().Keys.OrderBy(k => k));
            Assert.Equal(Enumerable.Range(1, 18), repository.GetModules().Select(m => m.ID).OrderBy(k => k));
            Assert.Equal(60000, repository.GetSchedules()[6].milisecToRun);
            Assert.Equal(3600000, repository.GetSchedules()[7].milisecToRun);
            Assert.Empty(repository.GetServersList());
        }

        [Fact]
        public void HostsAndDbServersAreCreatedUpdatedListedAndDeleted()
        {
            string db = TestAgent.UseNewDatabase();
            Repository repository = Repository.Instance;
            repository.CreateDBVersionOneOfOne(Guid.Empty.ToString(), string.Empty);

            // The returned host carries the id the repository assigned; the DB server below uses
            // it as HostServerID.
            HostServer host = repository.CreateUpdateHostServer(new HostServer
            {
                DisplayName = "web01",
                Ip = "127.0.0.1",
                WinCredentials = new WinCredential("user", "secret", WinCredential.CredentialType.Custom)
            });
            DBServer dbServer = new DBServer { DisplayName = "sql01", HostServerID = host.Id };
            dbServer.DBConnection = new DBConnection(0, "server=127.0.0.1;user id=sa;password=pw", DBConnection.ConnectionType.DBUser);
            dbServer = repository.CreateUpdateDBServer(dbServer);

            host.DisplayName = "web02";
            // Passing a host that already has an id updates it instead of creating another.
            Assert.Equal("web02", repository.CreateUpdateHostServer(host).DisplayName);

            var servers = repository.GetServersList();
            // The list is keyed by id plus the server kind, such as "1Host" or "1DBServer".
            Assert.Equal("web02", ((HostServer)servers[host.Id + "Host"]).DisplayName);
            DBServer listed = (DBServer)servers[dbServer.Id + "DBServer"];
            // Listing links each DB server to the very host object in the same list, not to a
            // copy.
            Assert.Same(servers[host.Id + "Host"], listed.HostServer);
            Assert.Equal("user", ((HostServer)listed.HostServer).WinCredentials.Username);
            Assert.Equal(DBConnection.ConnectionType.DBUser, listed.DBConnection.DBConnectionType);
            // Creating the host and the DB server wrote ten SERVER_MODULE rows.
            Assert.Equal(3 + 7, CountServerModules(db));

            Assert.True(repository.DeleteHostServer(host.Id));
            // Clearing the whole cache makes the listing below come from the database, not from an
            // entry left in the cache.
            ObdaDorCache.Instance.ClearCache(ClearCacheType.ALL, null);
            Assert.Empty(repository.GetServersList());
            // Deleting the host also removed its DB server and every SERVER_MODULE row.
            Assert.Equal(0, CountServerModules(db));
        }

        [Fact]
        public void SettingsAreInsertedThenUpdated()
        {
            TestAgent.UseNewDatabase();
            Repository repository = Repository.Instance;

            // With no setting stored yet, the account counts as activated.
            Assert.True(repository.IsAccountActivated);
            repository.SetAccountActivation(false);
            Assert.False(repository.IsAccountActivated);
            repository.SaveCredentials("company", "key1");
            repository.SaveCredentials("company", "key2");

            var stored = repository.GetSystemSettings();
            // The flag is kept as the text "False", and the second SaveCredentials call replaced
            // the first key.
            Assert.Equal("False", stored["is_account_activated"]);
            Assert.Equal("key2", stored["account_public_key"]);
            Assert.Equal("company", repository.GetIdentifier());
        }

        /// <summary>
        /// SQLite's count(*) comes back from ExecuteScalar as a long, hence the cast.
        /// </summary>
        private static long CountServerModules(string connectionString)
        {
            using (var con = new System.Data.SQLite.SQLiteConnection(connectionString))
            {
                con.Open();
                return (long)new System.Data.SQLite.SQLiteCommand("select count(*) from SERVER_MODULE", con).ExecuteScalar();
            }
        }
    }
}
