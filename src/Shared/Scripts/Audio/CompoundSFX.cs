/*
 * Describes a compound sound as raw effect keys played together, each pitched by this modifier
 * times its own.
 */
using System;
using AiUnity.Common.Patterns;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Shared.Scripts.Audio
{
    public class CompoundSFX<TRawSFXEnum> where TRawSFXEnum : struct, IComparable, IFormattable, IConvertible
    {
        [Required]
        public TRawSFXEnum[] layeredEffects;

        [Required]
        public SFXModifier modifier = new SFXModifier();
    }
}
