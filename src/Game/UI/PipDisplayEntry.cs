/*
 * A single page pip, lit by toggling its child object.
 */
using UnityEngine;

namespace Game.UI
{
    public class PipDisplayEntry : MonoBehaviour
    {
        [SerializeField] private GameObject _onObject;

        public void SetActive(bool active)
        {
            _onObject.SetActive(active);
        }
    }
}
