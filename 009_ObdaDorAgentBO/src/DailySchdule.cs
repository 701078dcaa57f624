/*
 * A schedule that fires either once a day at a set hour and minute or every N seconds, both
 * counted from a start date. The constructor calls ResetSchdule to set the first nextRunTime from
 * the current UTC time. After that, each ShouldRun call that finds the time due moves nextRunTime
 * forward by one period. The nextRunTime and fromDate fields belong to the base class.
 */
using System;
using System.Runtime.Serialization;
using ObdaDor.Utils;

namespace ObdaDor.Agent.BO
{
    [DataContract()]
    public class DailySchdule : BaseSchdule, ISchdule
    {
        public enum DailyType
        {
            OnceAt = 1,
            Every = 2
        };

        [DataMember()]
        readonly DailyType dailyType;
        [DataMember()]
        readonly TimeSpan at;
        [DataMember()]
        readonly int everyTimeSeconds;

        /// <summary>
        /// OnceAt gives 86,400,000 ms (one day). Every gives everyTimeSeconds times 1000, so 30
        /// seconds gives 30000. If an exception is thrown, it is logged and 5000 is returned.
        /// </summary>
        public int milisecToRun
        {
            get
            {
                int milisec = 0;
                try
                {
                    if (dailyType == DailyType.OnceAt)
                        milisec = 24 * 60 * 60 * 1000;
                    else
                        milisec = everyTimeSeconds * 1000;
                }
                catch (Exception e)
                {
                    Logger.WriteInfo("milisecToRun", 0, "failed to get milisecToRun", e);
                    milisec = 5000;
                }
                return milisec;
            }
        }

        public DailySchdule(int id, TimeSpan at, int everyTimeSeconds, DailyType dailyType, DateTime fromDate)
            : base(fromDate, id)
        {

            this.at = at;
            this.everyTimeSeconds = everyTimeSeconds;
            this.dailyType = dailyType;
            ResetSchdule();
        }

        public void ResetSchdule()
        {
            DateTime now = DateTime.UtcNow;

            switch (dailyType)
            {
                case DailyType.OnceAt:
                    // Today's date at the hour and minute of at; seconds are dropped. At 14:00
                    // with at = 09:30, today's 09:30 has passed, so the next run is tomorrow at
                    // 09:30.
                    DateTime daily = new DateTime(
                        now.Year,
                        now.Month,
                        now.Day,
                        at.Hours,
                        at.Minutes, 0);
                    if (fromDate < now)
                        if (daily > now)
                            nextRunTime = daily;
                        else
                            nextRunTime = daily.AddDays(1);
                    else
                    {
                        // For a future start date, the run is set on that date at the daily time.
                        // It moves one day later if that time falls before the start itself: from
                        // 10:00 on day D with at = 09:30, the run is D+1 at 09:30.
                        nextRunTime = fromDate.Date.Add(daily.TimeOfDay);
                        if (nextRunTime < fromDate)
                            nextRunTime = nextRunTime.AddDays(1);
                    }
                    break;
                case DailyType.Every:
                    if (now > fromDate)
                    {
                        // Rounds up to the next whole minute, so 14:05:42 gives 14:06:00.
                        now = now.AddMinutes(1);
                        nextRunTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                    }
                    else
                    {
                        // This also shifts the stored fromDate itself by one minute.
                        fromDate = fromDate.AddMinutes(1);
                        nextRunTime = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, fromDate.Hour, fromDate.Minute, 0);
                    }
                    break;
            }
        }

        public bool ShouldRun(DateTime currentTime)
        {
            bool shouldRun = false;

            // The check is strictly later, so a call at exactly nextRunTime returns false.
            if (currentTime > nextRunTime)
                shouldRun = true;

            if (shouldRun)
            {
                if (dailyType == DailyType.OnceAt)
                {
                    // Moves forward from the old nextRunTime, not from currentTime. After a long
                    // gap, each later call returns true again until nextRunTime has caught up.
                    nextRunTime = nextRunTime.AddDays(1);
                }
                else
                {
                    nextRunTime = nextRunTime.AddSeconds(everyTimeSeconds);
                }
            }

            return shouldRun;
        }

        public ISchdule Clone()
        {
            // A shallow copy. Because nextRunTime is a DateTime value, the clone can move forward
            // on its own without changing this schedule.
            return (DailySchdule)MemberwiseClone();
        }
    }
}
