using System;
using RentaBex.CrossPromo.Plugin.Manager;
using RentaBex.Common.Plugin.UI;
using AwesomeAssets.Utils;
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;
using Animator = UnityEngine.Animator;
using RentaBex.CrossPromo.Plugin.Utils;

namespace RentaBex.CrossPromo.Plugin.UI
{
    /// <summary>
    /// Shown award slot holding a single icon image.
    /// </summary>
    public class AwardContainer : MonoBehaviour
    {
        [Serializable]
        public class UI
        {
            public Image Icon;
        }

        public UI ui;

        public AwardContainer()
        {
        }

        /// <summary>
        /// Only activates the game object; no icon is assigned here.
        /// </summary>
        public void Init()
        {
            gameObject.SetActive(true);
        }
    }
}
