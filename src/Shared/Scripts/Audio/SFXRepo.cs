/*
 * Holds the Odin-serialized tables mapping compound effect keys to CompoundSFX and raw keys to
 * RawSFX, set in the inspector on the prefab that SFXService loads. Both lookups log a warning and
 * return null for an absent key, and SFXService checks for null and skips that effect.
 */
using System;
using System.Collections.Generic;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Shared.Scripts.Audio
{
    public abstract class SFXRepo<TCompoundSFXEnum, TRawSFXEnum> : SerializedMonoBehaviour where TRawSFXEnum : struct, IComparable, IFormattable, IConvertible where TCompoundSFXEnum : struct, IComparable, IConvertible, IFormattable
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

        /// <summary>
        /// Odin serialization is used because Unity's own serializer does not store dictionaries.
        /// </summary>
        [OdinSerialize] private Dictionary<TCompoundSFXEnum, CompoundSFX<TRawSFXEnum>> _soundEffects = new Dictionary<TCompoundSFXEnum, CompoundSFX<TRawSFXEnum>>();
        [OdinSerialize] private Dictionary<TRawSFXEnum, RawSFX<TRawSFXEnum>> _rawEffects = new Dictionary<TRawSFXEnum, RawSFX<TRawSFXEnum>>();

        public CompoundSFX<TRawSFXEnum> GetEffect(TCompoundSFXEnum effect)
        {
            if (!_soundEffects.ContainsKey(effect))
            {
                logger.Warn("Attempted to play non-existent Compound effect: " + effect);
                return null;
            }

            return _soundEffects[effect];
        }

        public RawSFX<TRawSFXEnum> GetRawEffect(TRawSFXEnum effect)
        {
            if (!_rawEffects.ContainsKey(effect))
            {
                logger.Warn("Attempted to play non-existent Raw effect: " + effect);
                return null;
            }

            return _rawEffects[effect];
        }
    }
}
