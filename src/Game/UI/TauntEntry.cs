/*
 * Defines the taunt message and one selectable entry in a taunt menu. Awake records the entry's
 * layout position as its shown state and collapses it to the centre of its parent at zero scale.
 * Show and Hide tween between these two states. Init fills the icon and label from one taunt in a
 * repo, and SendTaunt passes a UseTaunt with that taunt's index and the local player's index to
 * SendMsgUp.
 */
using DG.Tweening;
using Game.Localisation;
using Game.CoreLogic;
using Shared.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{
    /// <summary>
    /// This holds a taunt index and the sending player. The second constructor copies both fields
    /// from the network form.
    /// </summary>
    public class UseTaunt : IGameMessage
    {
        public int sender; // this is really the playerID
        public int taunt;

        /// <summary>
        /// The taunt index comes first and the sender second, the reverse of the field order.
        /// </summary>
        public UseTaunt(int taunt, int sender)
        {
            this.taunt = taunt;
            this.sender = sender;
        }

        public UseTaunt(NetTaunt net)
        {
            taunt = net.taunt;
            sender = net.sender;
        }
    }

    public class TauntEntry : MonoBehaviour
    {
        [Inject] private LLLocalisationService _localisation;

        [SerializeField, Sirenix.OdinInspector.Required] private CanvasGroup _fade;
        [SerializeField, Sirenix.OdinInspector.Required] private TextMeshProUGUI _label;
        [SerializeField, Sirenix.OdinInspector.Required] private Image _icon;

        private Vector2 _shownAnchor;
        private Vector2 _shownAnchorPos;
        private Vector2 _hiddenAnchor = new Vector2(0.5f, 0.5f);
        private Vector2 _hiddenAnchorPos = Vector2.zero;

        private RectTransform _entryTransform;

        private int _tauntIndex;
        private int _playerIdx;

        private void Awake()
        {
            _entryTransform = transform as RectTransform;
            // Only anchorMin is recorded, and Show sets both anchors to it, so the entry's layout
            // is expected to use a single anchor point.
            _shownAnchor = _entryTransform.anchorMin;
            _shownAnchorPos = _entryTransform.anchoredPosition;

            _entryTransform.anchoredPosition = _hiddenAnchorPos;
            _entryTransform.anchorMin = _hiddenAnchor;
            _entryTransform.anchorMax = _hiddenAnchor;
            // Zero scale keeps the entry invisible until Show. The fade alpha is left as laid out.
            _entryTransform.localScale = Vector2.zero;
        }

        public void Init(TauntRepo tauntRepo, int tauntIndex, int localPlayerIdx)
        {
            _playerIdx = localPlayerIdx;

            // tauntIndex must be a valid index into tauntRepo.taunts.
            var taunt = tauntRepo.taunts[tauntIndex];
            _tauntIndex = tauntIndex;

            _icon.gameObject.SetActive(taunt.icon != null);
            _label.gameObject.SetActive(!string.IsNullOrEmpty(taunt.textID));

            if (taunt.icon != null)
            {
                _icon.sprite = taunt.icon;
            }

            if (!string.IsNullOrEmpty(taunt.textID))
            {
                _label.text = _localisation.GetText(taunt.textID);
            }
        }

        public void Show(float duration)
        {
            // Killing any running Show or Hide tweens keeps two sets of anchor and scale tweens
            // from fighting.
            _fade.DOKill();
            _entryTransform.DOKill();
            _fade.DOFade(1f, duration);
            _entryTransform.DOAnchorMax(_shownAnchor, duration);
            _entryTransform.DOAnchorMin(_shownAnchor, duration);
            _entryTransform.DOAnchorPos(_shownAnchorPos, duration);
            // Scale finishes early: with a duration of 0.5s it reaches full size at 0.4s.
            _entryTransform.DOScale(1f, duration * 0.8f);
        }

        public void Hide(float duration)
        {
            _fade.DOKill();
            _entryTransform.DOKill();
            // The fade-out always takes 0.3s, whatever duration is passed.
            _fade.DOFade(0f, 0.3f);
            _entryTransform.DOAnchorMax(_hiddenAnchor, duration);
            _entryTransform.DOAnchorMin(_hiddenAnchor, duration);
            _entryTransform.DOAnchorPos(_hiddenAnchorPos, duration);
            _entryTransform.DOScale(0f, duration);
        }

        public void SendTaunt()
        {
            // _tauntIndex is the repo index given to Init, so the receiver must use the same
            // TauntRepo order.
            gameObject.SendMsgUp(new UseTaunt(_tauntIndex, _playerIdx));
        }
    }
}
