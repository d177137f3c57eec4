/*
 * Shows one friend in a pooled invite list. Init fades the row out for a null entry; otherwise it
 * sets the name and avatar and fades the row in. AddToggleCallback reports the row's current
 * friend whenever its toggle changes. Init is a coroutine, so a caller that yields on it waits for
 * a URL avatar to download before the row fades in. The callback must be added again after every
 * Init, because Init drops all toggle listeners.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Game.Localisation;
using Shared.Scripts;
using Shared.Scripts.Services;
using DG.Tweening;

public class InvitableFriendCell : MonoBehaviour {
    [SerializeField]
    private CanvasGroup _enabledItems;

    [SerializeField]
    private Text _nameText;

    [SerializeField]
    private LLUsernameFontStyler _nameTextStyler;

    [SerializeField]
    private RawImage _avatar;

    [SerializeField]
    private SteamAvatar _steamAvatar;

    [SerializeField]
    private CanvasGroup _background;
    
    [SerializeField]
    private Toggle _toggle;

    private FriendEntry _playerData;

    private bool _preInit;

    private static readonly Color offlineColour = new Color(0.5f, 0.5f, 0.5f);

    /// <summary>
    /// Does its work only on the cell's first Init, so the dimmed starting look (hidden content,
    /// half-faded background) is set before the first entry and not again when the cell is reused.
    /// </summary>
    private void PreInit() {

        if (_preInit) {
            return;
        }
        _preInit = true;

        _enabledItems.alpha = 0;
        _background.alpha = 0.5f;
    }
    
    public IEnumerator Init(FriendEntry player) {
        PreInit();
        // The toggle is cleared on every Init, even when the friend is unchanged, so a reused cell
        // never shows a stale selection; its listener is dropped first, as clearing is no
        // selection.
        _toggle.onValueChanged.RemoveAllListeners();
        _toggle.isOn = false;

        // The same friend again keeps the current name, avatar and fade untouched.
        if (player == _playerData) {
            yield break;
        }
        _playerData = player;

        // Stops a content fade still running from an earlier Init, so two fades don't compete for
        // the same alpha.
        _enabledItems.DOKill();

        if (player == null) {
            _enabledItems.DOFade(0, 0.3f);
            _background.DOFade(0.5f, 0.3f);
            yield break;
        }

        _nameText.text = player.Name;
        _nameTextStyler.UpdateStyle();
        
        // A friend with an avatar URL gets the downloaded texture. Otherwise the avatar is fetched
        // by uId and tinted grey with offlineColour while the friend is offline.
        if (player.Avatar != null) {
            var avatar = new WWW(player.Avatar);
            yield return avatar;

            _avatar.texture = avatar.texture;
            avatar.Dispose();
        } else {
            _steamAvatar.Fetch(player.uId);
            _avatar.color = player.Online ? Color.white : offlineColour;
        }
        
        _enabledItems.DOFade(1f, 0.3f).SetEase(Ease.OutCirc);
        _background.DOFade(1f, 0.3f).SetEase(Ease.OutCirc);
    }

    public void AddToggleCallback(System.Action<FriendEntry> action) {
        _toggle.onValueChanged.RemoveAllListeners();
        _toggle.onValueChanged.AddListener((a) => {
            // Reads _playerData when the toggle changes rather than when the listener is added, so
            // it reports whichever friend the cell shows at that moment.
            action(_playerData);
        });
    }
}
