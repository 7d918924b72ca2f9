using System;
using System.Collections.Generic;
using IDEA.CommonModels.Tests;

namespace IDEA.CommonModels.Interfaces
{
    /// <summary>
    /// One executed step of a test run. The root step has no Parent.
    /// </summary>
    public interface ITEStepResult
    {
        string StepName { get; }

        string StateName { get; }

        string MethodName { get; }

        int Position { get; }

        StepFailType? FailType { get; }

        bool Passed { get; }

        string Details { get; }

        int Attempts { get; }

        double DurationInSeconds { get; }

        DateTime StartTime { get; }

        StepTimeoutState TimeoutCondition { get; }

        StepMaxAttemptsState MaxAttemptsCondition { get; }

        ITEStepResult Parent { get; }

        IEnumerable<ITEStepResult> Children { get; }
    }
}
