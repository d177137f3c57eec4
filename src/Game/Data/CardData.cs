using Game.CoreLogic.Cards;
using LoveLetter.Scripts.Audio;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Game.Data
{
    /// <summary>
    /// Data for a single card type.  Stored as prefabs directly on the CardCollection object.
    /// </summary>
    [RequireComponent(typeof(CardBehaviour))]
    public class CardData : MonoBehaviour
    {
        //Which card type is this
        //IMPORTANT: The values must match the ScriptedActionFactory action types and the game design doc card order
        public enum eType
        {
            Guard,
            Priest,
            Baron,
            Handmaid,
            Prince,
            King,
            Countess,
            Princess
        }

        public eType Type;

        public int DeckCount;

        public int Score;

        public string CardName;

        public string CardDescription;

        public Sprite SmallImage;
        public Sprite FullImage;
        public Sprite IconImage;
        public Sprite BankImage;
        public Sprite NumberImage;

        public Sprite BigCardBackground;

        [Header("FX")]
        public ParticleSystem PlayedEffect;
        public bool PlayEffectSound;
        [ShowIf("PlayEffectSound")]
        public LLSFXRepo.EventSoundEffect EffectSFX;
        public float PlayedEffectDesktopScalar = 1.6f;

        /// <summary>
        /// Looks the component up on every access; RequireComponent ensures it is present.
        /// </summary>
        public CardBehaviour Behaviour {
            get {
                return GetComponent<CardBehaviour>();
            }
        }
    }
}
