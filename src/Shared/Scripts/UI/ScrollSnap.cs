/*
 * Makes a ScrollRect settle on whole pages, one per active child of the snap container, and shows
 * optional left and right buttons only where there is a page to move to. Drag events are passed on
 * to the ScrollRect. On release, a drag shorter than the flick threshold snaps to the nearest
 * page, and a longer one moves at least one page in the drag direction. Pages sit at normalized
 * positions 1 / (pages − 1) apart along the chosen axis. _currentChildIdx, the page index, is
 * updated by scrolling, by drags and by the buttons.
 */
using Shared.Scripts.Services;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Shared.Scripts.UI {
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler {
        enum SnapDirection {
            Horizontal, Vertical
        }
        
        [Inject]
        private FrameRateService _fpsService;
        
        [SerializeField]
        [Required]
        private Transform _snapContainer;

        [SerializeField]
        private SnapDirection _snapDirection;
        
        [SerializeField]
        private Button _moveLeftButton;
        [SerializeField]
        private Button _moveRightButton;
        /// <summary>
        /// The minimum drag length along the snap direction, in the units GetWorldPosFromEvent
        /// returns, that counts as a flick rather than a plain release.
        /// </summary>
        [SerializeField]
        private float _flickThresholdDistance = 0.3f;

        private ScrollRect _scrollRect;
        /// <summary>
        /// Left set by OnEndDrag unless the release was a flick. The next scroll change then calls
        /// SnapPosition once more and clears the flag.
        /// </summary>
        private bool _doSnap;
        private Vector2 _startDragPos;
        private bool _dragging = false;
        private float _swipeDuration;
        private int _currentChildIdx;
        /// <summary>
        /// Length in seconds of every page tween started through DONormPos.
        /// </summary>
        private float _snapTime = 0.2f;

        public void Awake() {
            _scrollRect = GetComponent<ScrollRect>();
            _scrollRect.onValueChanged.AddListener(OnScrollPosChanged);
            _currentChildIdx = 0;
        }

        /// <summary>
        /// Outside a drag, works out the page from the scroll position and shows the buttons for
        /// it. For example, 5 pages and a position of 0.5 give a delta of 0.25 and page 2, so both
        /// buttons show. When shown, the left button is scaled to (-1, 1, 1), a horizontal mirror.
        /// </summary>
        private void OnScrollPosChanged(Vector2 newPos) {
            if (_doSnap) {
                SnapPosition();
                _doSnap = false;
            } else if (!_dragging && _moveLeftButton != null && _moveRightButton != null) {
                var childrenCnt = GetActualChildCount(_snapContainer);
                // With one page, delta is infinite, so the index rounds to 0 and only the right
                // button shows.
                var delta = 1f / (childrenCnt - 1);
                _currentChildIdx = Mathf.RoundToInt(GetNormPos() / delta);

                if (_currentChildIdx == 0) {
                    _moveLeftButton.transform.DOScale(0f, 0.10f).OnComplete(() => {
                        _moveLeftButton.gameObject.SetActive(false);
                    });
                    _moveRightButton.gameObject.SetActive(true);
                    _moveRightButton.transform.DOScale(1f, 0.10f);
                } else if (_currentChildIdx >= childrenCnt - 1) {
                    _moveLeftButton.gameObject.SetActive(true);
                    _moveLeftButton.transform.DOScale(new Vector3(-1, 1, 1), 0.10f);
                    _moveRightButton.transform.DOScale(0f, 0.10f).OnComplete(() => {
                        _moveRightButton.gameObject.SetActive(false);
                    });
                } else if (_currentChildIdx > 0 && _currentChildIdx < childrenCnt - 1) {
                    _moveLeftButton.gameObject.SetActive(true);
                    _moveRightButton.gameObject.SetActive(true);
                    _moveLeftButton.transform.DOScale(new Vector3(-1, 1, 1), 0.10f);
                    _moveRightButton.transform.DOScale(1f, 0.10f);
                } else {
                    _moveLeftButton.transform.DOScale(0f, 0.10f).OnComplete(() => {
                        _moveLeftButton.gameObject.SetActive(false);
                    });
                    _moveRightButton.transform.DOScale(0f, 0.10f).OnComplete(() => {
                        _moveRightButton.gameObject.SetActive(false);
                    });
                }
            }
        }

        void SnapPosition() {
            var childrenCnt = GetActualChildCount(_snapContainer);
            // With one page the step is 1, not infinity, so the target is not 0 * infinity (NaN).
            var delta = 1f / Mathf.Max(childrenCnt - 1, 1);
            // Rounds to the nearest page. For example, 4 pages give a delta of 1/3, so a position
            // of 0.6 is 1.8 pages and snaps to page 2 at about 0.667.
            var snapIndex = Mathf.RoundToInt(GetNormPos() / delta);                                                                              
            var snapTargetPos = Mathf.Clamp01(snapIndex * delta);
            DONormPos(snapTargetPos).SetEase(Ease.OutCirc).SetFrameRatePriority(_fpsService, FrameRatePriority.High);
        }

        float GetNormPos() {
            return (_snapDirection == SnapDirection.Horizontal ? _scrollRect.horizontalNormalizedPosition : _scrollRect.verticalNormalizedPosition);
        }

        float GetVelocity() {
            return (_snapDirection == SnapDirection.Horizontal ? _scrollRect.velocity.x : _scrollRect.velocity.y);
        }

        Tweener DONormPos(float pos) {
            // Tweens only the axis chosen by _snapDirection, over _snapTime, with the caller
            // adding ease and frame-rate priority.
            return (_snapDirection == SnapDirection.Horizontal ? _scrollRect.DOHorizontalNormalizedPos(pos, _snapTime) : _scrollRect.DOVerticalNormalizedPos(pos, _snapTime));
        }

        /// <summary>
        /// Counts only children that are active themselves, so pages turned off with
        /// SetActive(false) take no slot in the page spacing.
        /// </summary>
        private int GetActualChildCount(Transform parent) {
            var count = 0;
            foreach (Transform child in parent) {
                if (child.gameObject.activeSelf) {
                    count++;
                }
            }
            return count;
        }

        public void OnEndDrag(PointerEventData eventData) {
            // Passes the release on to the ScrollRect before any snap tween starts, so its own
            // end-of-drag handling runs first.
            _scrollRect.OnEndDrag(eventData);
            _doSnap = true;           
            _dragging = false;
            
            var dragDelta = _startDragPos - (Vector2)(_snapContainer as RectTransform).GetWorldPosFromEvent(eventData);
            // Along the snap direction; positive means dragged left (or down), toward a higher position.
            var dragAlong = _snapDirection == SnapDirection.Horizontal ? dragDelta.x : dragDelta.y;
            var dragDist = Mathf.Abs(dragAlong);
            if (dragDist >= _flickThresholdDistance) {
                _doSnap = false;
                var childrenCnt = GetActualChildCount(_snapContainer);
                var delta = 1f / (childrenCnt - 1);
                // The page the position is now nearest, compared with the page recorded in
                // OnBeginDrag.
                var snapIndex = Mathf.RoundToInt(GetNormPos() / delta);

                // A flick that did not cross a page midpoint moves one page in the drag direction.
                if (snapIndex == _currentChildIdx) {
                    if (dragAlong > 0) {
                        snapIndex++;
                    } else {
                        snapIndex--;
                    }

                    // Clamp01 keeps a flick past the first or last page at 0 or 1. For example,
                    // index −1 gives −delta, which clamps to 0.
                    var snapTargetPos = Mathf.Clamp01(snapIndex * delta);
                    DONormPos(snapTargetPos).SetEase(Ease.OutCirc).SetFrameRatePriority(_fpsService, FrameRatePriority.High);
                } else {
                    SnapPosition();
                }
            } else {
                SnapPosition();
            }
        }

        /// <summary>
        /// Steps one page back from _currentChildIdx rather than from the scroll position, and
        /// shows the right button again if it was hidden, since a later page now exists.
        /// </summary>
        public void MoveLeft() {
            if (_currentChildIdx == 0) {
                return;
            }
            if (!_moveRightButton.gameObject.activeInHierarchy) {
                _moveRightButton.gameObject.SetActive(true);
                _moveRightButton.transform.DOScale(1f, 0.10f);
            }
            var childrenCnt = GetActualChildCount(_snapContainer);
            var delta = 1f / (childrenCnt - 1);
            _currentChildIdx--;
            var snapTargetPos = Mathf.Clamp01(_currentChildIdx * delta);
            DONormPos(snapTargetPos).SetEase(Ease.OutCirc).SetFrameRatePriority(_fpsService, FrameRatePriority.High);
        }

        /// <summary>
        /// Does nothing on the last page. Otherwise it shows the left button again if it was
        /// hidden, then steps one page forward from _currentChildIdx.
        /// </summary>
        public void MoveRight() {
            if (_currentChildIdx >= GetActualChildCount(_snapContainer) - 1) {
                return;
            }
            if (!_moveLeftButton.gameObject.activeInHierarchy) {
                _moveLeftButton.gameObject.SetActive(true);
                _moveLeftButton.transform.DOScale(new Vector3(-1, 1, 1), 0.10f);
            }
            var childrenCnt = GetActualChildCount(_snapContainer);
            var delta = 1f / (childrenCnt - 1);
            _currentChildIdx++;
            var snapTargetPos = Mathf.Clamp01(_currentChildIdx * delta);
            DONormPos(snapTargetPos).SetEase(Ease.OutCirc).SetFrameRatePriority(_fpsService, FrameRatePriority.High);
        }

        /// <summary>
        /// Stops any snap tween still running so it doesn't pull against the drag. It also records
        /// the starting page and pointer position that OnEndDrag compares against.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData) {
            _scrollRect.DOKill();
            _doSnap = false;
            _dragging = true;
            
            var childrenCnt = GetActualChildCount(_snapContainer);
            var delta = 1f / (childrenCnt - 1);
            _currentChildIdx = Mathf.RoundToInt(GetNormPos() / delta);
            _startDragPos = (_snapContainer as RectTransform).GetWorldPosFromEvent(eventData);
            _swipeDuration = 0;
            _scrollRect.OnBeginDrag(eventData);
            StartCoroutine(StartDragTimer());
        }

        /// <summary>
        /// Adds each frame's time to _swipeDuration until OnEndDrag clears _dragging, which ends
        /// the loop.
        /// </summary>
        System.Collections.IEnumerator StartDragTimer() {
            while (_dragging) {
                _swipeDuration += Time.deltaTime;
                yield return null;
            }
        }
    }
}
