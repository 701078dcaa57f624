/*
 * Checks the agent's utility classes on their own. FileBackUp is tested for ordering, numbering
 * across restarts and its cap of 1800 files. ObdaDorCache is tested for expiry and prefix
 * clearing, and DailySchdule for the run times of Every and OnceAt schedules. Server objects are
 * checked to write XML and to round-trip through the data-contract serializer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.Module.Basic.MSSQL;
using ObdaDor.Utils;
using ObdaDor.Utils.Cache;
using Xunit;

namespace ObdaDor.Tests
{
    [Collection("Agent")]
    public class LibraryTests
    {
        [Fact]
        public void FileBackUpReadsBackOldestFirstAndForgetsWhatWasRead()
        {
            FileBackUp backUp = TestAgent.UseNewBackUpFolder();

            backUp.SaveFile(Encoding.UTF8.GetBytes("first"), "cpu");
            // The 20 ms pauses keep the three saves apart in time, so oldest-first order is well
            // defined.
            Thread.Sleep(20);
            backUp.SaveFile(Encoding.UTF8.GetBytes("second"), "disk");
            Thread.Sleep(20);
            backUp.SaveFile(Encoding.UTF8.GetBytes("third"), "cpu");
            Assert.True(backUp.FileExists);

            // ReadFile hands back the bytes and removes the file, so once every file is read the
            // backup is empty.
            var read = backUp.GetFiles().Select(f =>
            {
                byte[] data;
                Assert.True(backUp.ReadFile(f, out data));
                return Encoding.UTF8.GetString(data);
            }).ToList();

            Assert.Equal(new[] { "first", "second", "third" }, read);
            Assert.Empty(backUp.GetFiles());
            Assert.Equal(0, backUp.FileExistsCount);
            Assert.False(backUp.FileExists);

            // After a restart the numbering goes on past the files the earlier run left.
            backUp.SaveFile(Encoding.UTF8.GetBytes("before"), "cpu");
            // A new FileBackUp over the same folder starts with empty numbering, yet its next save
            // must not overwrite the file left there.
            backUp = TestAgent.UseNewBackUpFolder(backUp.GetFiles()[0].DirectoryName);
            backUp.SaveFile(Encoding.UTF8.GetBytes("after"), "cpu");
            // OrderBy sorts the texts alphabetically, so the expected order is "after", "before"
            // whatever the file names are.
            Assert.Equal(new[] { "after", "before" }, backUp.GetFiles().Select(f => File.ReadAllText(f.FullName)).OrderBy(t => t));
        }

        [Fact]
        public void FileBackUpAtItsCapDropsTheOldestFileAndKeepsTheNewData()
        {
            FileBackUp backUp = TestAgent.UseNewBackUpFolder();
            for (int i = 0; i < 1800; i++)
                backUp.SaveFile(Encoding.UTF8.GetBytes("old"), "cpu");

            // The 1801st save hits the cap: the count stays at 1800, and the new content is among
            // the kept files.
            backUp.SaveFile(Encoding.UTF8.GetBytes("new"), "cpu");

            FileInfo[] files = backUp.GetFiles();
            Assert.Equal(1800, files.Length);
            Assert.Contains("new", files.Select(f => File.ReadAllText(f.FullName)));
        }

        [Fact]
        public void CacheEntriesExpireAndPrefixClearKeepsOtherKeys()
        {
            ObdaDorCache cache = ObdaDorCache.Instance;
            object value;
            cache.Insert("test_short", 1, 0.2, false, false);
            cache.Insert("test_kept", 2, 60, false);
            cache.Insert("MSSQL_1_a", 3, 60, true);
            cache.Insert("MSSQL_1_b", 4, 60, true);

            // 400 ms is twice the 0.2 seconds given to test_short, so that entry has expired while
            // the 60-second entries have not.
            Thread.Sleep(400);
            Assert.False(cache.TryGetValue("test_short", out value));

            cache.ClearCache(ClearCacheType.SPECIFIC_KEY_PREFIX, "MSSQL_1_");
            Assert.False(cache.TryGetValue("MSSQL_1_a", out value));
            Assert.False(cache.TryGetValue("MSSQL_1_b", out value));
            Assert.True(cache.TryGetValue("test_kept", out value));
            Assert.Equal(2, value);
        }

        [Fact]
        public void EveryScheduleFirstRunsAtTheNextWholeMinuteThenEachInterval()
        {
            DailySchdule schedule = new DailySchdule(1, TimeSpan.Zero, 30, DailySchdule.DailyType.Every, new DateTime(2015, 3, 3));
            // Worked example: at 10:15:20 the first run is 10:16:00. ShouldRun is false at exactly
            // that time and true one second later. That true call moves NextRunTime on by the
            // 30-second interval to 10:16:30, so a check at 10:16:02 is false again.
            DateTime first = schedule.NextRunTime;

            Assert.Equal(0, first.Second);
            Assert.InRange((first - DateTime.UtcNow).TotalSeconds, 0, 60);
            Assert.False(schedule.ShouldRun(first));
            Assert.True(schedule.ShouldRun(first.AddSeconds(1)));
            Assert.Equal(first.AddSeconds(30), schedule.NextRunTime);
            Assert.False(schedule.ShouldRun(first.AddSeconds(2)));

            // The clone keeps its own schedule state: running it at first plus 31 seconds leaves
            // the original's NextRunTime untouched.
            ISchdule copy = schedule.Clone();
            Assert.True(copy.ShouldRun(first.AddSeconds(31)));
            Assert.Equal(first.AddSeconds(30), schedule.NextRunTime);
        }

        [Fact]
        public void OnceAtScheduleFirstRunsAtItsTimeOfDayFromItsStartDate()
        {
            DateTime now = DateTime.UtcNow;
            // Started weeks ago: the coming run at its time, an hour ago (so tomorrow) or in an hour.
            foreach (int hours in new[] { 23, 1 })
            {
                // For now at 14:35, 23 gives 13:00, already past today, so the next run is
                // tomorrow at 13:00; 1 gives 15:00 today. Near midnight the modulo wraps: at
                // 23:10, 1 gives 00:00 tomorrow, still within a day.
                TimeSpan at = TimeSpan.FromHours((now.Hour + hours) % 24);
                DateTime next = new DailySchdule(5, at, 0, DailySchdule.DailyType.OnceAt, now.Date.AddDays(-21)).NextRunTime;
                Assert.InRange(next, now, now.AddDays(1));
                Assert.Equal(at, next.TimeOfDay);
            }

            // Starting in three days: at its time on that day.
            DailySchdule later = new DailySchdule(5, TimeSpan.FromHours(10), 0, DailySchdule.DailyType.OnceAt, now.Date.AddDays(3));
            Assert.Equal(now.Date.AddDays(3).AddHours(10), later.NextRunTime);
        }

        [Fact]
        public void ServerObjectsWriteTheirXmlAndGoThroughTheDataContractSerializer()
        {
            HostServer host = new HostServer(3, "web01", "web01", new WinCredential("user", "secret", WinCredential.CredentialType.Custom), "127.0.0.1");
            Assert.Equal("web01", (string)host.CreateXMLNode().Attribute("displayname"));
            HostServer copy = Serialize.DataContractDeSerializer<HostServer>(Serialize.DataContractSerializer(host));
            Assert.Equal(ServerType.Host, copy.ServerType_Value);
            Assert.Equal("127.0.0.1", copy.Ip);

            // A new DBServer already has a DBConnection whose UserName is the empty string, not
            // null.
            Assert.Equal(string.Empty, new DBServer().DBConnection.UserName);
            Assert.Equal(5, new DBConnection(5, "server=127.0.0.1;user id=sa", DBConnection.ConnectionType.DBUser).Id);
            Assert.Equal("0", new MSSQLQueryStatsData().keysessionid);

            SessionStats stats = new SessionStats { Sql_Handle = "0x01" };
            stats.sessions["1"] = new SQLHandleSession { LoginName = "sa", Count = 2 };
            // The session is stored through sessions but read back from the copy's sessionList.
            SessionStats statsCopy = Serialize.DataContractDeSerializer<SessionStats>(Serialize.DataContractSerializer(stats));
            Assert.Equal("sa", statsCopy.sessionList.Single().LoginName);
        }
    }
}
