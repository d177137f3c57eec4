namespace Shared.Scripts.Services
{
    /// <summary>
    /// The platform holder's service the game runs under (e.g. Steam).
    /// </summary>
    public interface IFirstPartyService
    {
        /// <summary>
        /// The player's id on that platform, or null when there is none.
        /// </summary>
        string GetClientId();
    }
}
