using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    /// <summary>
    /// Changes the target image between its normal and glow sprites.
    /// </summary>
    public class GlowImage : MonoBehaviour
    {
        [ SerializeField ] private Image _target;
        [ SerializeField ] private Sprite _normal;
        [ SerializeField ] private Sprite _glow;

        public void SetGlowing( bool isGlowing )
        {
            _target.sprite = isGlowing ? _glow : _normal;
        }
    }
}
