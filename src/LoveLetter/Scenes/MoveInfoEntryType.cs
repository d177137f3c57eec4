namespace LoveLetter.Scenes
{
    /// <summary>
    /// Which kind of line a MoveInfoEntryConfig describes: a player or a card effect.
    /// </summary>
    public enum MoveInfoEntryType
    {
        Player,
        Effect
    }
}
