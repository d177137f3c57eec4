/*
 * Sets up the desktop tutorial dialog. The constructor hands the game root, HUDs, hand, dialog
 * roots and layout rectangles to the base class and also stores them in fields. SetupUI then loads
 * and initialises the dialog scene, and MoveDialogWithX forwards repositioning requests to it.
 * SetupUI must finish before MoveDialogWithX is used, since SetupUI is what assigns the dialog.
 */
using Game.Localisation;
using LoveLetter.Scenes;
using LoveLetter.Scenes.Desktop;
using LoveLetter.Scripts.Audio;
using Shared.Scripts.Services;
using System.Collections;
using UnityEngine;

namespace Game.Tutorial
{
    public class TutorialDesktopUI : TutorialUI
    {
        public TutorialDesktopUI(
                          LLGameDesktopRoot gameRoot,
                          LLLocalisationService localisationService,
                          SceneDirector director,
                          PlayerHUD playerHUD,
                          PlayerHUD aiHUD,
                          UI.PlayerHand playerHand,
                          LLCardInfoDialogRoot cardInfoRoot,
                          LLMoveViewDialogRoot moveViewRoot,
                          LLGuardSelectDialogRoot guardSelect,
                          RectTransform deck,
                          RectTransform bank,
                          RectTransform logButton) : base(gameRoot, localisationService, director, playerHUD, aiHUD, playerHand, cardInfoRoot, moveViewRoot, guardSelect, deck, bank, logButton)
        {
            _gameRoot = gameRoot;
            _localisationService = localisationService;
            _director = director;
            _playerHUD = playerHUD;
            _aiHUD = aiHUD;
            _playerHand = playerHand;
            _cardInfoView = cardInfoRoot;
            _moveInfoView = moveViewRoot;
            _guardSelectDialog = guardSelect;
            _deck = deck;
            _bank = bank;
            _logButton = logButton;
        }

        public override IEnumerator SetupUI()
        {
            // Yielding the scene first lets it load, and the root's Ready is awaited before Init,
            // so the dialog is never initialised half-built.
            var tutorialDialogScene = _director.AddNewScene<LLTutorialDialogDesktopRoot>();
            yield return tutorialDialogScene;
            yield return tutorialDialogScene.Root.Ready;
            _tutorialDialog = tutorialDialogScene.Root;
            _tutorialDialog.Init(this);
            // Hide(0) leaves the dialog invisible until the tutorial first shows it.
            _tutorialDialog.Hide(0);
            
            _dialogCamera = _tutorialDialog.GetComponent<Camera>();
            // Records the dialog camera's starting depth in an inherited field.
            _originalCameraDepth = _dialogCamera.depth;

            yield return _localisationService.Ready;
        }

        public IEnumerator MoveDialogWithX(float xPosPercent, float yPosPercent, float pivotX)
        {
            // This method takes x first but the root's method takes y first, so the arguments are
            // reordered here; the cast relies on SetupUI having created the desktop root.
            yield return ((LLTutorialDialogDesktopRoot)_tutorialDialog).MoveDialogWithX(yPosPercent, xPosPercent, pivotX);
        }
    }
}
