using Game.Data;
using Game.Localisation;
using Shared.Scripts;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Game.Scenes;
using Game.CoreLogic;
using Facepunch.Steamworks;
using DG.Tweening;

namespace Game.UI.Game_Config
{
    /// <summary>
    /// Drives one player slot on the game-setup screen. Enable binds the slot to a player index and
    /// its shared GamePlayerConfig, picks an icon by index and writes it back into that config,
    /// then refreshes the labels and fades the slot in; Disable fades it back to the dimmed look.
    /// Toggling the player type edits the same config object and sends a ChangePlayerTypeMessage
    /// upward so parents can react.
    /// </summary>
    public class ConfigPlayerEntry : MonoBehaviour
    {
        [SerializeField] private LLIconRepo _iconRepo;
        [SerializeField, Required] private Text _playerName;
        [SerializeField, Required] private LLFontStyler _playerNameStyler;
        [SerializeField, Required] private Image _playerTypeImage;
        [SerializeField, Required] private Image _playerImage;
        [SerializeField, Required] private SpriteCollection _sprites;
        [SerializeField, Required] private CanvasGroup _enabledInfoContainer;
        [SerializeField, Required] private CanvasGroup _background;

        private GamePlayerConfig _playerConfig;
        private int _playerIndex;

        private int _playerIconIndex;
        public bool Enabled { get; private set; }

        private void Start()
        {
            // A background alpha of 0.5 matches the dimmed look Hide fades to, so slots begin
            // looking disabled.
            _background.alpha = 0.5f;
        }


        public void Enable( int playerIndex, GamePlayerConfig playerConfig )
        {
            Enabled = true;

            _playerIndex = playerIndex;

            _playerConfig = playerConfig;

            // The icon index equals the player index, so slot 2 shows sprite 2 and also records 2
            // in the config.
            _playerIconIndex = _playerIndex;
            _playerImage.sprite = _sprites.GetSpriteFromIndex( _playerIconIndex );

            _playerConfig.playerIconIndex = _playerIconIndex;

            if( _playerIndex == 0 )
            {
                // Slot 0's button is made non-interactable, so its type can't be toggled from the
                // UI.
                GetComponent<Button>().interactable = false;
            }

            UpdateFromConfig();

            Show();
        }

        public void Disable()
        {
            Enabled = false;

            Hide();
        }

        private void Show()
        {
            // Running tweens on the transform and info container are killed so a fade from an
            // earlier Show or Hide does not fight this one.
            transform.DOKill();
            _enabledInfoContainer.DOKill();


            _enabledInfoContainer.DOFade( 1f, 0.3f );
            _background.DOFade( 1f, 0.3f );
        }

        private void Hide()
        {
            transform.DOKill();
            _enabledInfoContainer.DOKill();
            _enabledInfoContainer.DOFade( 0f, 0.3f );
            _background.DOFade( 0.5f, 0.3f );
        }

        public void ToggleHumanControlled()
        {
            // Any type other than Human, including AI, becomes Human.
            _playerConfig.type = ( _playerConfig.type == GameConfig.ePlayerType.Human )
                ? GameConfig.ePlayerType.AI 
                : GameConfig.ePlayerType.Human;

            UpdateFromConfig();

            GameMessage.SendMsgUp( gameObject, new ChangePlayerTypeMessage { playerIndex = _playerIndex, type = _playerConfig.type } );
        }

        public void ChangeAIDifficulty()
        {

        }

        public void ShowAIBio()
        {

        }

        public void UpdateFromConfig( float duration = 0.5f )
        {
            _playerName.text = _playerConfig.playerName;
            _playerNameStyler.UpdateStyle();
            _playerTypeImage.sprite = _iconRepo.GetPlayerTypeIcon( _playerConfig.type );
        }
    }
}
