using LoveLetter.Scripts.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Collections;
using Game.Localisation;
using DG.Tweening;

/// <summary>
/// Pooled leaderboard row showing rank, name and score; the avatar loads separately through
/// LoadAvatar.
/// </summary>
public class LeaderboardCell : MonoBehaviour {
    [SerializeField]
    private CanvasGroup _enabledItems;

    [SerializeField]
    private TextMeshProUGUI _nameText;
        
    [SerializeField]
    private LLUsernameFontStyler _nameTextStyler;

    [SerializeField]
    private Image _avatar;

    [SerializeField]
    private CanvasGroup _background;
    
    [SerializeField]
    private TextMeshProUGUI _scoreText;
    
    [SerializeField]
    private TextMeshProUGUI _positionLabel;

    [SerializeField]
    private Image _avatarBorderFirstPlaceImage;

    [SerializeField]
    private Image _avatarBorderImage;
    
    private LeaderboardEntry _playerData;

    /// <summary>
    /// The avatar the row shows until an entry's own has loaded. Serialized, so that rows cloned
    /// from this one get it rather than the avatar this row has loaded.
    /// </summary>
    [SerializeField]
    private Sprite _defaultAvatar;

    private bool _preInit;

    private void PreInit() {

        if (_preInit) {
            return;
        }
        _preInit = true;

        _enabledItems.alpha = 0;
        _background.alpha = 0.5f;
        // The first row takes its own sprite as the default; a row cloned from another starts
        // from that row's default, not from the avatar it had loaded.
        if (_defaultAvatar == null) {
            _defaultAvatar = _avatar.sprite;
        }
        _avatar.sprite = _defaultAvatar;
    }

    public void Init(LeaderboardEntry player) {
        PreInit();
        
        // Same entry as before keeps the current display and tweens.
        if (player == _playerData) {
            return;
        }
        _playerData = player;

        // A new entry starts from the default avatar; the one loaded for the last entry is
        // destroyed with its texture.
        if (_avatar.sprite != _defaultAvatar) {
            Destroy(_avatar.sprite.texture);
            Destroy(_avatar.sprite);
            _avatar.sprite = _defaultAvatar;
        }

        _enabledItems.DOKill();

        if (player == null) {
            _enabledItems.DOFade(0, 0.3f);
            _background.DOFade(0.5f, 0.3f);
        } else {
            _nameText.text = player.Name;
            _nameTextStyler.UpdateStyle();

            // Rank 1 gets its own border; every other rank uses the normal one.
            if (_playerData.Rank == 1) {
                _avatarBorderFirstPlaceImage.gameObject.SetActive(true);
                _avatarBorderImage.gameObject.SetActive(false);
            } else {
                _avatarBorderFirstPlaceImage.gameObject.SetActive(false);
                _avatarBorderImage.gameObject.SetActive(true);
            }
            _positionLabel.text = _playerData.Rank.ToString();
            _scoreText.text = player.Score.ToString();
            
            _enabledItems.DOFade(1f, 0.3f).SetEase(Ease.OutCirc);
            _background.DOFade(1f, 0.3f).SetEase(Ease.OutCirc);
        }
    }

    /// <summary>
    /// Needs Init with a non-null entry first, since it reads the stored entry's avatar URL.
    /// </summary>
    public IEnumerator LoadAvatar() {
        var entry = _playerData;
        var avatar = new WWW(_playerData.Avatar);
        yield return avatar;
        // Failed downloads keep the default sprite, and a download for an entry the cell no longer
        // shows is dropped.
        if (entry != _playerData || avatar.error != null && avatar.error.Length > 0) {
            avatar.Dispose();
            yield break;
        }
        // Each read of WWW.texture makes a new texture, so it is read once. An 8x8 texture is
        // taken as a failed image decode, and the bytes are parsed as a GIF instead; only the
        // first frame is shown, and the other textures are destroyed.
        var texture = avatar.texture;
        if (texture.width == 8 && texture.height == 8) {
            yield return StartCoroutine(UniGif.GetTextureListCoroutine(avatar.bytes, delegate(System.Collections.Generic.List<UniGif.GifTexture> gifTexList, int loopCount, int width, int height) {
                // A GIF with no frames falls back to the 8x8 texture.
                if (gifTexList.Count == 0) {
                    _avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), _avatar.sprite.pivot, _avatar.sprite.pixelsPerUnit);
                    return;
                }
                Destroy(texture);
                for (var f = 1; f < gifTexList.Count; f++) {
                    Destroy(gifTexList[f].m_texture2d);
                }
                var tex = gifTexList[0].m_texture2d;
                _avatar.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), _avatar.sprite.pivot, _avatar.sprite.pixelsPerUnit);
            }, FilterMode.Bilinear, TextureWrapMode.Clamp, false));
        } else {
            _avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), _avatar.sprite.pivot, _avatar.sprite.pixelsPerUnit);
        }
        avatar.Dispose();
    }
}
