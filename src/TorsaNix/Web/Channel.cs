namespace TorsaNix.Web
{
    /// <summary>
    /// The store the game was installed from; the backend uses it to pick the products and links it
    /// returns. The names are sent as they are, so they must not be renamed.
    /// </summary>
    public enum Channel
    {
        appstore,
        googleplay,
        steam,
    }
}
