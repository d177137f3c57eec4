/*
 * Holds an award icon reference set in the inspector. Init only activates the object, and the
 * constructor does nothing.
 */
using System;
using RentaBex.CrossPromo.Plugin.Manager;
using RentaBex.Common.Plugin.UI;
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using RentaBex.CrossPromo.Plugin.Utils;

namespace RentaBex.CrossPromo.Plugin.UI
{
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
        /// Activation is all this does; the icon is left unchanged.
        /// </summary>
        public void Init()
        {
            gameObject.SetActive(true);
        }
    }
}
