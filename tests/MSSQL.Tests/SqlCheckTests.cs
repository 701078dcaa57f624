using ObdaDor.Agent.BL;
using ObdaDor.Agent.BO;
using ObdaDor.Configuration.App;
using Xunit;

namespace MSSQL.Tests
{
    public class SqlCheckTests
    {
        private static DBServer Instance(string user, string password, DBConnection.ConnectionType type)
        {
            return new DBServer { DBConnection = new DBConnection(0, StandIn.ConnectionString(user, password), type) };
        }

        // The configuration app's own check (AppManager.ConnectToSQL with Resources.RenbeRa_Login_check),
        // which it runs in-process for Windows-auth instances; the stand-in serves SQL logins only,
        // so the instance gives one.
        [Fact]
        public void InProcessCheckPassesOnlyForSysadmin()
        {
            Assert.True(AppManager.CheckRemoteSQL(Instance("sa", "Sa.Pass1", DBConnection.ConnectionType.Win)));
            Assert.False(AppManager.CheckRemoteSQL(Instance("monitor", "Mon.Pass1", DBConnection.ConnectionType.Win)));
            Assert.False(AppManager.CheckRemoteSQL(Instance("sa", "nope", DBConnection.ConnectionType.Win)));
        }

        // A SQL-login instance is checked by the agent: the SQL command on the AimConfiguration
        // pipe (ConfigurationPipeServer).
        [Fact]
        public void PipeCheckPassesOnlyForSysadmin()
        {
            ConfigurationPipeServer.Start();
            try
            {
                Assert.True(AppManager.CheckRemoteSQL(Instance("sa", "Sa.Pass1", DBConnection.ConnectionType.DBUser)));
                Assert.False(AppManager.CheckRemoteSQL(Instance("monitor", "Mon.Pass1", DBConnection.ConnectionType.DBUser)));
                Assert.False(AppManager.CheckRemoteSQL(Instance("sa", "nope", DBConnection.ConnectionType.DBUser)));
            }
            finally
            {
                ConfigurationPipeServer.Stop();
            }
        }
    }
}
