namespace Assets.Plugins.RentaBex.CrossPromo.Code.UI
{
    /// <summary>
    /// The screen edge the cross-promo banner sticks to.
    /// </summary>
    public enum BannerPosition
    {
        top,
        bottom
    }
}
