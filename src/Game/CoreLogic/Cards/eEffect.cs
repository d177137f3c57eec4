namespace Game.CoreLogic.Cards
{
    /// <summary>
    /// What a played card does, as shown by the move info entries and their icons.
    /// </summary>
    public enum eEffect
    {
        Discard,
        Compare,
        CardGuess,
        Draw,
        LookAt,
        Protected,
        Swap
    }
}
