/*
 * Shrinks the attached camera's viewport height by the fraction of screen height outside the safe
 * area, once at Awake. The loss is split evenly between top and bottom.
 */
namespace Shared.Scripts.UI
{
    using UnityEngine;

    public class CameraSafeAreaLetterbox : MonoBehaviour
    {
        public void Awake()
        {
            var safeAreaHeight = Screen.safeArea.height;
            var deviceHeight = Screen.height;
            // Example: screen 2436 tall with safe area 2172 gives about 0.108; the rect moves up
            // 0.054 and loses 0.108 of height.
            var normalizedHeightLoss = 1f - (safeAreaHeight / deviceHeight);

            // A safe area as tall as the screen leaves the camera rect untouched.
            if (normalizedHeightLoss <= 0f)
            {
                return;
            }

            var camera = GetComponent<Camera>();
            camera.rect = new Rect(camera.rect.x, camera.rect.y + normalizedHeightLoss / 2f,
                camera.rect.width, camera.rect.height - normalizedHeightLoss);
        }
    }
}
