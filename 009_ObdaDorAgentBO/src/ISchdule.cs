/*
 * Declares a schedule contract for deciding run times, cloning and resetting.
 */
using System;

namespace ObdaDor.Agent.BO
{
    public interface ISchdule
    {
        bool ShouldRun(DateTime currentTime);
        DateTime NextRunTime { get; }
        int milisecToRun { get; }
        ISchdule Clone();
        void ResetSchdule();
    }
}
