/*
 * Holds a try count and a timestamp, presumably for retrying plans.
 */
using System;

namespace ObdaDor.Agent.Module.Basic.MSSQL
{
    public class PlanTryObject
    {
        public int TryCnt { get; set; }
        public DateTime Time { get; set; }
    }
}
