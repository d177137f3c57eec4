/*
 * Shows one pip per page and lights only the current page's pip. Init must run before SetPage so
 * that the pip array exists.
 */
using Shared.Scripts.UI;
using UnityEngine;

namespace Game.UI
{
    public class PipDisplay : MonoBehaviour
    {
        [SerializeField] private RectTransform _pipContainer;
        private PipDisplayEntry[] pips;

        public void Init(int numPages)
        {
            pips = _pipContainer.InitPooledList<PipDisplayEntry>(numPages);
        }

        public void SetPage(int pageIdx)
        {
            for (int i = 0; i < pips.Length; i++)
            {
                // An index outside the pip range, such as -1, turns every pip off.
                pips[i].SetActive(i == pageIdx);
            }
        }
    }
}
