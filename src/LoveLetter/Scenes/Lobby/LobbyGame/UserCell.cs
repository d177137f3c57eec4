/*
 * Shows one player slot as either empty or filled with a player's name and avatar, fading between
 * the two looks with DOTween. Init is called repeatedly with the slot's current occupant. PreInit
 * sets the starting look only once, and a call with the same player as last time returns early, so
 * no fade restarts.
 */
using Game.Localisation;
using Shared.Scripts;
using Sirenix.OdinInspector;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace LoveLetter.Scenes.Lobby.LobbyGame
{
	/// <summary>
	/// Represents a single player cell in a user list.
	/// </summary>
	public class UserCell : MonoBehaviour
	{
		[SerializeField] private CanvasGroup _enabledItems;
		[SerializeField] private Text _nameText;
		[SerializeField] private LLUsernameFontStyler _nameTextStyler;
		[SerializeField] private Image _avatar;
		[SerializeField] private CanvasGroup _background;
		[SerializeField, Required] private SpriteCollection _userAvatars;

		private Shared.DordaTec.Player _playerData;

		private bool _preInit;

		private void PreInit()
		{
			if (_preInit)
			{
				return;
			}

			_preInit = true;
			_enabledItems.alpha = 0f;
			_background.alpha = 0.5f;
		}

		/// <summary>
		/// idx picks the avatar sprite, so a slot's avatar follows its position rather than the
		/// player.
		/// </summary>
		public void Init(Shared.DordaTec.Player player, int idx)
		{
			PreInit();

			if (player == _playerData)
			{
				return;
			}

			_playerData = player;

			// Stops any running fade on the content, so the new fade does not compete with an
			// earlier one.
			_enabledItems.DOKill();

			if (player == null)
			{
				_enabledItems.DOFade(0f, 0.3f);
				_background.DOFade(0.5f, 0.3f);
			}
			else
			{
				_nameText.text = player.Id;
				_nameTextStyler.UpdateStyle();

				_avatar.sprite = _userAvatars.GetSpriteFromIndex(idx);

				_enabledItems.DOFade(1f, 0.3f).SetEase(Ease.OutSine);
				_background.DOFade(1f, 0.3f).SetEase(Ease.OutSine);
			}
		}
	}
}
