namespace Game.CoreLogic.Cards
{
    /// <summary>
    /// How an effect turned out for the player it names; None shows no result icon.
    /// </summary>
    public enum eEffectResult
    {
        None,
        Succeeded,
        Failed,
        OutOfRound,
        Draw,
        Neutral,
        Discard
    }
}
