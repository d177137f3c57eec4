/*
 * A marker component with no members, used as DeckDisplay's pooled card type.
 */
using DG.Tweening;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace Game.UI.Gameplay
{
    public class DeckDisplayCard : MonoBehaviour
    {
        #region Attributes
        
        #endregion
    }
}
