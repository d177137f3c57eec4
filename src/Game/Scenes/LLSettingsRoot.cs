/*
 * Runs a settings menu whose open and close are animated, and loads a credits dialog as its own
 * scene. GoRoutine adds the credits scene through the director and keeps its root, so ShowCredits
 * and HideCredits work only once that load has finished. Awake hides the menu. Show registers Hide
 * with the back-button manager and plays a fade, a grow from zero scale and a turn on the Y axis.
 * Hide unregisters itself, saves PlayerPrefs and plays the reverse, deactivating the object when
 * the shrink ends. All these tweens use SetUpdate(true), so they run on unscaled time and still
 * play while Time.timeScale is zero.
 */
using System.Collections;
using DG.Tweening;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

namespace Game.Scenes
{
    public class LLSettingsRoot  : SceneRoot
    {
        [Inject] 
        protected BackButtonManager _backButtonManager;
        
        [Inject]
        private FrameRateService _fpsService;
        
        [Inject]
        private LLSFXService _sfx;
        
        [Inject]
        private HelpshiftService _helpshift;
        
        [Inject]
        private SceneDirector _director;
        
        [SerializeField, Required]
        private CanvasGroup _container;
        
        [SerializeField, Required]
        private CanvasGroup _background;
        
        [SerializeField, Required]
        private Transform[] _punchElements;

        private LLCreditsRoot _creditsDialog;

        /// <summary>
        /// Show starts the container at -80 degrees on Y and turns it by +80 to rest at 0; Hide
        /// turns it by -80 again.
        /// </summary>
        private float _rotAmount = 80;
        
        protected override IEnumerator GoRoutine()
        {
            var creditsLoad = _director.AddNewScene<LLCreditsRoot>();
            yield return creditsLoad;
            _creditsDialog = creditsLoad.Root;
        }

        public void Awake()
        {
            _container.alpha = 0;
            _background.alpha = 0;
            gameObject.SetActive(false);
        }

        public void Show()
        {
            _backButtonManager.Push(this.Hide);
            // A close still running would otherwise shrink, turn and deactivate the menu shown now.
            _background.DOKill();
            _container.DOKill();
            _container.transform.DOKill();
            _background.alpha = 0;
            _container.alpha = 0;
            gameObject.SetActive(true);
            _background.DOFade(1, 0.4f).SetUpdate(true);
            _container.DOFade(1, 0.1f).SetUpdate(true);
            // The blendable rotate below is relative, so this starting angle sets where it ends:
            // -80 plus 80 gives 0.
            _container.transform.localEulerAngles = new Vector3(0, -_rotAmount, 0);
            _container.transform.localScale = Vector3.zero;
            _container.transform.DOScale(1, 0.4f).SetUpdate(true).SetEase(Ease.OutSine);
            _container.transform.DOBlendableLocalRotateBy(new Vector3(0, _rotAmount, 0), 0.4f).SetUpdate(true).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High);
            
            //kill and reset any existing punch animations:
            foreach (var t in _punchElements)
            {
                // Killing a punch part way can leave the element enlarged, so its scale is reset
                // to one before the next punch starts.
                t.DOKill();
                t.localScale = Vector3.one;
            }
            
            UIUtils.TweenPunch(_punchElements, 0.1f, 0.4f, 1.15f);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
        }

        public virtual void Hide()
        {
            _backButtonManager.Pop(this.Hide, false);
            // Writes any changed preferences to disk each time the menu closes.
            PlayerPrefs.Save();
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuSelect);
            _background.DOFade(0, 0.3f).SetUpdate(true);
            _container.DOFade(0, 0.3f).SetUpdate(true);
            _container.transform.DOBlendableLocalRotateBy(new Vector3(0, -_rotAmount, 0), 0.25f).SetUpdate(true);
            // The object is deactivated only when the 0.3 s shrink ends; if Show kills this tween
            // first, the OnComplete does not run.
            _container.transform.DOScale(0, 0.3f).SetUpdate(true).SetFrameRatePriority(_fpsService, FrameRatePriority.High).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
            
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClose);
        }

        public void ShowCredits()
        {
            // Null until GoRoutine has finished loading the credits scene.
            _creditsDialog.Show();
        }

        public void HideCredits()
        {
            _creditsDialog.Hide();
        }

        public void HelpshiftButton()
        {
            _helpshift.ShowFAQs();
        }
    }
}
