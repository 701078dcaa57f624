using System;
using System.Linq;
using System.Text;
using System.Threading;
using ObdaDor.Agent.BO;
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
            Thread.Sleep(20);
            backUp.SaveFile(Encoding.UTF8.GetBytes("second"), "disk");
            Thread.Sleep(20);
            backUp.SaveFile(Encoding.UTF8.GetBytes("third"), "cpu");
            Assert.True(backUp.FileExists);

            var read = backUp.GetFiles().Select(f =>
            {
                byte[] data;
                Assert.True(backUp.ReadFile(f, out data));
                return Encoding.UTF8.GetString(data);
            }).ToList();

            Assert.Equal(new[] { "first", "second", "third" }, read);
            Assert.Empty(backUp.GetFiles());
            Assert.False(backUp.FileExists);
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
            DateTime first = schedule.NextRunTime;

            Assert.Equal(0, first.Second);
            Assert.InRange((first - DateTime.UtcNow).TotalSeconds, 0, 60);
            Assert.False(schedule.ShouldRun(first));
            Assert.True(schedule.ShouldRun(first.AddSeconds(1)));
            Assert.Equal(first.AddSeconds(30), schedule.NextRunTime);
            Assert.False(schedule.ShouldRun(first.AddSeconds(2)));

            ISchdule copy = schedule.Clone();
            Assert.True(copy.ShouldRun(first.AddSeconds(31)));
            Assert.Equal(first.AddSeconds(30), schedule.NextRunTime);
        }
    }
}
