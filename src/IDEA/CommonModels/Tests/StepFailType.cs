namespace IDEA.CommonModels.Tests
{
    /// <summary>
    /// Why a failed step failed. Stored as an unsigned byte.
    /// </summary>
    public enum StepFailType : byte
    {
        Failed,
        Error,
        Timeout,
        MaxAttempts
    }
}
