namespace IDEA.CommonModels.Tests
{
    /// <summary>
    /// Whether a step used up its attempts. Stored as an unsigned byte.
    /// </summary>
    public enum StepMaxAttemptsState : byte
    {
        NotSet,
        NotReached,
        Reached
    }
}
