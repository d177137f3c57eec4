namespace Game.Tutorial
{
    /// <summary>
    /// Outcome of a tutorial step; the name is what analytics reports.
    /// </summary>
    public enum StepStatus
    {
        FAILED,
        COMPLETED,
        QUIT
    }
}
