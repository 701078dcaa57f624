using ObdaDor.Agent.BL;
using ObdaDor.Agent.BO;
using Xunit;

namespace MSSQL.Tests
{
    public class SqlCheckTests
    {
        // The agent's SQL pipe command (ConfigurationPipeServer, pipe AimConfiguration) as the
        // configuration app calls it: a sysadmin login passes, a plain login lacks the admin
        // permission, a wrong password gets no connection.
        [Fact]
        public void PipeSqlCommandChecksTheLogin()
        {
            ConfigurationPipeServer.Start();
            ServerActionResult admin = new ConfigurationPipeClient().Start(new[] { "SQL", StandIn.ConnectionString("sa", "Sa.Pass1") });
            ServerActionResult plain = new ConfigurationPipeClient().Start(new[] { "SQL", StandIn.ConnectionString("monitor", "Mon.Pass1") });
            ServerActionResult wrong = new ConfigurationPipeClient().Start(new[] { "SQL", StandIn.ConnectionString("sa", "nope") });
            ConfigurationPipeServer.Stop();

            Assert.True(string.IsNullOrWhiteSpace(admin.Result), admin.Result);
            Assert.Equal("no admin permission", plain.Result);
            Assert.StartsWith("no connection|", wrong.Result);
            Assert.Contains("Login failed for user 'sa'", wrong.Result);
        }
    }
}
