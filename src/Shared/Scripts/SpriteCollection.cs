using UnityEngine;

namespace Shared.Scripts
{
    /// <summary>
    /// The player art, one entry per player icon index in each array: the avatar in its plain,
    /// winning, losing and out-of-round poses, the result banners, and the player's colour.
    /// </summary>
    [CreateAssetMenu(fileName = "SpriteCollection", menuName = "Shared/SpriteCollection")]
    public class SpriteCollection : ScriptableObject
    {
        [SerializeField] private Sprite[] _sprites;
        [SerializeField] private Sprite[] _winnerSprites;
        [SerializeField] private Sprite[] _loserSprites;
        [SerializeField] private Sprite[] _outOfRoundSprites;
        [SerializeField] private Sprite[] _bannerSprites;
        [SerializeField] private Sprite[] _smallBannerSprites;
        [SerializeField] private Color[] _playerColours;

        public Sprite GetSpriteFromIndex(int index)
        {
            return _sprites[index];
        }

        public Sprite GetWinnerSpriteFromIndex(int index)
        {
            return _winnerSprites[index];
        }

        public Sprite GetLoserSpriteFromIndex(int index)
        {
            return _loserSprites[index];
        }

        public Sprite GetOutOfRoundSpriteFromIndex(int index)
        {
            return _outOfRoundSprites[index];
        }

        public Sprite GetBannerSpriteFromIndex(int index)
        {
            return _bannerSprites[index];
        }

        public Sprite GetSmallBannerSpriteFromIndex(int index)
        {
            return _smallBannerSprites[index];
        }

        public Color GetPlayerColourFromIndex(int index)
        {
            return _playerColours[index];
        }
    }
}
