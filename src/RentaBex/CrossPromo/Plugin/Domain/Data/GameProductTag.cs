namespace RentaBex.CrossPromo.Plugin.Domain.Data
{
    /// <summary>
    /// Catalogue filters of the more-games popup's tabs. A product can carry several tags; the
    /// names are sent to the catalogue as they are written here.
    /// </summary>
    public enum GameProductTag
    {
        featured,
        board,
        family,
        gamer
    }
}
