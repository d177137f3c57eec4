/*
 * Moves a ScrollRect one page at a time between the panels under _snapContainer, along the
 * configured axis. Page positions are evenly spaced normalized values based on the number of
 * active panels. The current page is found by rounding the current normalized position to the
 * nearest page. ViewGameSettings steps one page forward and CloseGameSettings one page back. The
 * scroll axis is enabled for each DOTween snap and disabled again when the tween completes. Each
 * tween is registered with FrameRateService at high priority.
 */
namespace Shared.Scripts.UI
{
    using DG.Tweening;
    using Shared.Scripts.Services;
    using Sirenix.OdinInspector;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    [RequireComponent(typeof(ScrollRect))]
    public class GameConfigScrollSnap : MonoBehaviour
    {
        [Inject] private FrameRateService _fpsService;
        
        private enum SnapDirection
        {
            Horizontal,
            Vertical
        }

        [SerializeField] [Required] private Transform _snapContainer;
        [SerializeField] private SnapDirection _snapDirection;

        private ScrollRect _scrollRect;
        private bool _doSnap;

        // || Params
        private float _snapTime = 0.2f;

        public void Awake()
        {
            _scrollRect = GetComponent<ScrollRect>();
        }

        /// <summary>
        /// <para>
        ///   Scroll to next game setting
        /// </para>
        /// </summary>
        public void ViewGameSettings()
        {
            // Example: three active panels give 2 gaps, so snapVal is 0.5 and pages sit at 0, 0.5
            // and 1.
            float totalCount = GetActualChildCount(_snapContainer) - 1;
            float snapVal = 1 / totalCount;
            int snapIndex = 0;
            
            // ScrollRect's vertical normalized position is 1 at the top, so moving forward
            // vertically subtracts a page while horizontally it adds one.
            if(_snapDirection == SnapDirection.Horizontal)
                snapIndex = Mathf.RoundToInt(GetNormPos() / snapVal) + 1;
            else
                snapIndex = Mathf.RoundToInt(GetNormPos() / snapVal) - 1;
            
            // Example: horizontal position 0.5 with snapVal 0.5 gives index 2 and target 1; on the
            // last page the target is clamped to 1, so the view stays put.
            var snapTargetValue = Mathf.Clamp01(snapIndex * snapVal);
            
            if(_snapDirection == SnapDirection.Horizontal)
            {
                // The axis is opened only for the tween and closed in OnComplete.
                _scrollRect.horizontal = true;
                _scrollRect.DOHorizontalNormalizedPos(snapTargetValue, _snapTime).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High).OnComplete(() => 
                {
                    _scrollRect.horizontal = false;
                });
            }
            else
            {
                _scrollRect.vertical = true;
                _scrollRect.DOVerticalNormalizedPos(snapTargetValue, _snapTime).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High).OnComplete(() => 
                {
                    _scrollRect.vertical = false;
                });
            }
        }

        /// <summary>
        /// <para>
        ///  Return to the base information panel from options
        /// </para>
        /// </summary>
        public void CloseGameSettings()
        {
            // Same page maths as ViewGameSettings with the direction reversed: back is one page
            // down horizontally and one page up vertically.
            float totalCount = GetActualChildCount(_snapContainer) - 1;
            float snapVal = 1 / totalCount;
            int snapIndex = 0;
            
            if(_snapDirection == SnapDirection.Horizontal)
                snapIndex = Mathf.RoundToInt(GetNormPos() / snapVal) - 1;
            else
                snapIndex = Mathf.RoundToInt(GetNormPos() / snapVal) + 1;
            
            // Clamping keeps the first page at 0 when already there.
            var snapTargetValue = Mathf.Clamp01(snapIndex * snapVal);
            
            if(_snapDirection == SnapDirection.Horizontal)
            {
                _scrollRect.horizontal = true;
                _scrollRect.DOHorizontalNormalizedPos(snapTargetValue, _snapTime).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High).OnComplete(() => 
                {
                    _scrollRect.horizontal = false;
                });
            }
            else
            {
                _scrollRect.vertical = true;
                _scrollRect.DOVerticalNormalizedPos(snapTargetValue, _snapTime).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High).OnComplete(() => 
                {
                    _scrollRect.vertical = false;
                });
            }
        }

        // || Convenience Methods
        private float GetNormPos()
        {
            // Reads the axis matching _snapDirection so both snap methods share the same rounding.
            return _snapDirection == SnapDirection.Horizontal ? 
                _scrollRect.horizontalNormalizedPosition : _scrollRect.verticalNormalizedPosition;
        }
        
        /// <summary>
        /// <para>
        ///  Get the actual amount of screens
        ///  Conditionally avoid counting the ones that are disabled
        /// </para>
        /// </summary>
        private int GetActualChildCount(Transform parent)
        {
            var totalActive = 0;

            foreach (Transform child in parent)
            {
                // Uses activeSelf, so a panel counts here even if a parent object is inactive.
                if (child.gameObject.activeSelf)
                {
                    totalActive++;
                }
            }

            return totalActive;
        }
    }
}
