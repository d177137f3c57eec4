/*
 * Shrinks a dialog's parent rect to configured size limits, then scales each child container down
 * evenly so it fits within the parent's width minus padding. DoLayout runs at Start and can be
 * called again through ICustomLayoutElement. It resets child scales to one first, so each pass
 * measures from a clean state. A limit field left at -1 is not applied.
 */
using Shared.Scripts.UI;
using UnityEngine;

namespace Assets.Shared.Scripts.UI
{
    class DialogScaler : MonoBehaviour, ICustomLayoutElement
    {
        [SerializeField] private RectTransform _parentContainer;
        [SerializeField] private RectTransform[] _childContainers;
        [SerializeField] private float _padding;
        /// <summary>
        /// The minimum width is enforced only on standalone platforms; see ClampWidth.
        /// </summary>
        [SerializeField] private float _minWidth = -1;
        [SerializeField] private float _maxWidth = -1;
        [SerializeField] private float _maxHeight = -1;

        private void Start()
        {
            DoLayout();
        }

        public void DoLayout()
        {
            foreach (var child in _childContainers)
            {
                // ScaleDialog only writes a scale when a child is too wide, so without this reset
                // a child that now fits would keep an older, smaller scale.
                child.transform.localScale = Vector3.one;
            }

            // Clamping runs before scaling so ScaleDialog measures the final parent width.
            ClampWidth();
            ClampHeight();
            
            foreach (var child in _childContainers)
            {
                ScaleDialog(child);
            }
        }

        private void ClampWidth()
        {
            if (_maxWidth != -1)
            {
                if (_parentContainer.rect.width > _maxWidth)
                {
                    _parentContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _maxWidth);
                }
            }

            if (CalmeFenGlobalSettings.platformInfo.isStandalone && _minWidth != -1)
            {
                if (_parentContainer.rect.width < _minWidth)
                {
                    _parentContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _minWidth);
                }
            }
        }

        private void ClampHeight()
        {
            if (_maxHeight != -1)
            {
                if (_parentContainer.rect.height > _maxHeight)
                {
                    _parentContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _maxHeight);
                }
            }
        }

        private void ScaleDialog(RectTransform childContainer)
        {
            float parentWidth = _parentContainer.rect.width - _padding;
            float childWidth = childContainer.rect.width;

            if (childWidth > parentWidth)
            {
                // Example: parent 800 with padding 40 gives 760; a 950-wide child gets scale 0.8
                // on all three axes, while narrower children stay at 1.
                float scale = parentWidth/childWidth;
                childContainer.transform.localScale = Vector3.one * scale;
            }
        }
    }
}
