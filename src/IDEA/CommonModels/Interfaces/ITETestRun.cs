using System;
using System.Collections.Generic;

namespace IDEA.CommonModels.Interfaces
{
    /// <summary>
    /// One executed test run as the test executor reports it. StepResults holds every step of the
    /// run, the root and all its descendants, linked through their Parent and Children.
    /// </summary>
    public interface ITETestRun
    {
        int Nest { get; }

        string Barcode { get; }

        DateTime StartTime { get; }

        DateTime EndTime { get; }

        double DurationInSeconds { get; }

        bool Passed { get; }

        IEnumerable<ITEStepResult> StepResults { get; }
    }
}
