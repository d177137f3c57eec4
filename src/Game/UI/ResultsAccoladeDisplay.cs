/*
 * Builds and animates the grid of accolade medals a player earned, with one horizontal row per
 * distinct accolade and one icon in it for each time that accolade was earned. Init must run
 * before AnimateAccolades, which scales and fades the icons in row by row. Clicking a row sends a
 * message up the hierarchy carrying every row's info, the chosen accolade and the player.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using Game.Achievements;
using Game.CoreLogic;
using Game.Localisation;
using LoveLetter.Scenes;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.Achievements;
using Shared.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using WaitForSeconds = UnityEngine.WaitForSeconds;

namespace Game.UI
{
    public class ResultsAccoladeDisplay : MonoBehaviour
    {
        [Inject] private AchievementService _achievements;
        [Inject] private LLSFXService _sfx;
        [SerializeField] private GridLayoutGroup _container;
        [SerializeField] private ParticleSystem _coinSparkleParticle;

        /// <summary>
        /// Pooled rows, one per key of EarnedAccolades, built in the same order as
        /// _accoladeInfoConfigs.
        /// </summary>
        private HorizontalLayoutGroup[] _accoladeGroups;

        private System.Collections.Generic.List<AccoladeInfoConfig> _accoladeInfoConfigs;
        private Player _player;

        public void Init(Player player)
        {
            _player = player;
            _accoladeGroups = UIUtils.InitPooledList<HorizontalLayoutGroup>(_container.transform, player.EarnedAccolades.Count);
            _accoladeInfoConfigs = new System.Collections.Generic.List<AccoladeInfoConfig>();

            int accIdx = 0;
            // Accolade IDs are sorted in descending order, so the row order does not depend on the
            // dictionary's own order.
            var accoladeKeys = player.EarnedAccolades.Keys.OrderByDescending(key => key).ToArray();
            foreach(string accoladeID in accoladeKeys)
            {
                LLAccolade accolade = (LLAccolade)_achievements.GetAchievement(accoladeID).currentState;
                var container = _accoladeGroups[accIdx].transform;
                // Icon width comes from the grid's height. When there are more rows than the
                // grid's constraint count, the width and row spacing shrink to 60 percent, so a
                // 100-unit grid gives 60-unit icons.
                float accoladeHeight = (_container.transform as RectTransform).rect.height;

                if(player.EarnedAccolades.Count > _container.constraintCount)
                {
                    accoladeHeight *= 0.6f;
                    _accoladeGroups[accIdx].spacing = _accoladeGroups[accIdx].spacing * 0.6f;
                }

                UIUtils.InitPooledList<Image>(container, player.EarnedAccolades[accoladeID], null, (icon, idx) =>
                {
                    icon.sprite = accolade.Icon;

                    var canvasGroup = icon.GetComponent<CanvasGroup>();
                    canvasGroup.alpha = 0.0f;

                    var layoutElement = icon.GetComponent<LayoutElement>();

                    layoutElement.preferredWidth = accoladeHeight;
                });

                container.GetComponent<Button>().onClick.AddListener(() => ShowAccolade(accoladeID));

                // The row's last icon is stored as the anchor for that accolade's info view.
                _accoladeInfoConfigs.Add(new AccoladeInfoConfig(accolade, container.GetChild(container.childCount - 1) as RectTransform));

                accIdx++;
            }
            
        }

        /// <summary>
        /// Each icon shrinks from triple size to normal while fading in, 0.1 s after the previous
        /// icon, with a further 0.05 s pause between rows.
        /// </summary>
        public IEnumerator AnimateAccolades()
        {
            foreach (var accoladeGroup in _accoladeGroups)
            {
                int iconIdx = 0;
                
                while (iconIdx < accoladeGroup.transform.childCount)
                {
                    var icon = accoladeGroup.transform.GetChild(iconIdx);
                    icon.localScale = Vector3.one * 3f;
                    icon.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
                    icon.GetComponent<CanvasGroup>().DOFade(1f, 0.2f);
                    _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MedalTally);
                    UIUtils.PlayParticle(_coinSparkleParticle, icon);
                    yield return new WaitForSeconds(0.1f);
                    iconIdx++;
                }

                yield return new WaitForSeconds(0.05f);
            }
        }

        private void ShowAccolade(string accoladeID)
        {
            GameMessage.SendMsgUp(gameObject, new ViewAccoladeMsg(_accoladeInfoConfigs, (LLAccolade)_achievements.GetAchievement(accoladeID).currentState, _player));
        }
    }
}
