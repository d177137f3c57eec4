/*
 * Configures one raw sound: clips picked at random, a mode used when this effect's own clips are
 * already playing, and exclusiveMode used when clips of the listed exclusiveEffects are playing.
 */
using System;
using AiUnity.Common.Patterns;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Shared.Scripts.Audio
{
    public class RawSFX<TRawSFXEnum> where TRawSFXEnum : struct, IComparable, IFormattable, IConvertible
    {
        [Required]
        public AudioClip[] clips;

        [HeaderAttribute("Exclusive Mode")]
        public ExclusiveMode selfExclusiveMode = ExclusiveMode.None;

        [HeaderAttribute("")]
        public TRawSFXEnum[] exclusiveEffects;

        [HeaderAttribute("")]
        [Required]
        public SFXModifier modifier = new SFXModifier();

        public ExclusiveMode exclusiveMode = ExclusiveMode.StopOthers;
    }
}
