using System;

namespace TorsaNix.RestApi
{
    /// <summary>
    /// A game of the showcase catalogue, as the cross-promotion service returns it.
    /// </summary>
    [Serializable]
    public class ShowcaseProduct
    {
        /// <summary>
        /// The product's place on the more-games grid: its size in cells and its picture.
        /// </summary>
        [Serializable]
        public class TileInfo
        {
            public int Width = 1;
            public int Height = 1;
            public string Image;
        }

        public string Id;
        public string Name;
        public string Description;
        /// <summary>
        /// The product's page in the store of the player's platform.
        /// </summary>
        public string StoreUrl;
        public string[] Tags;
        public TileInfo Tile = new TileInfo();
        /// <summary>
        /// Picture of the horizontal banner (5:1), and of the header of the game details.
        /// </summary>
        public string BannerImage;
        /// <summary>
        /// Number of awards the game won, shown as icons in the game details.
        /// </summary>
        public int Awards;
    }
}
