/*
 * Writes a build label into the TMP_Text on the same object at Start; for build 42 on branch
 * develop it reads "develop :: 0.0.42-" followed by the platform, and release builds leave the
 * branch part empty.
 */
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using Shared.Scripts;
using TMPro;
using UnityEngine;

namespace Shared.Scripts
{
    public class BuildVersionSlug : MonoBehaviour
    {
        private NLogger _logger;
        private NLogger logger
        {
            get
            {
                _logger = _logger ?? NLogManager.Instance.GetLogger(this);
                return _logger;
            }
        }

        private void Start()
        {
            var label = GetComponent<TMP_Text>();
            // Without a label it logs an error and changes nothing.
            if (label == null)
            {
                logger.Error("This component requires a TMP_Text attached to this game object");
                return;
            }

            label.text = $"{BuildVersion.Branch} :: {BuildVersion.GameVersion}-{BuildVersion.Platform}";
        }
    }
}
