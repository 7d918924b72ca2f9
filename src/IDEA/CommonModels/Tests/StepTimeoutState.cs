namespace IDEA.CommonModels.Tests
{
    /// <summary>
    /// Whether a step ran into its timeout. Stored as an unsigned byte.
    /// </summary>
    public enum StepTimeoutState : byte
    {
        NotSet,
        NotReached,
        Reached
    }
}
