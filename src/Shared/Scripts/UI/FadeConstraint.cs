/*
 * Copies the alpha of a source CanvasGroup onto this object's CanvasGroup every frame, so the
 * object fades in step with the source.
 */
namespace Shared.Scripts.UI
{
    using UnityEngine;

    [RequireComponent(typeof(CanvasGroup))]
    public class FadeConstraint : MonoBehaviour
    {
        [SerializeField]
        [Sirenix.OdinInspector.Required]
        private CanvasGroup _source;

        private CanvasGroup _self;

        private void Awake()
        {
            _self = GetComponent<CanvasGroup>();
        }

        private void Update()
        {
            // Runs each frame, so this group's own fades are overwritten by the source value.
            _self.alpha = _source.alpha;
        }
    }
}
