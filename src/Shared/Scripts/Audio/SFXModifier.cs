/*
 * Supplies a pitch multiplier that is either fixed or drawn between _minPitch and _maxPitch, with
 * the inspector showing only the fields for the chosen mode and flagging a minimum above the
 * maximum.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Shared.Scripts.Audio
{
    public class SFXModifier
    {
        [SerializeField] private bool _randomPitch;

        [SerializeField, HideIf(nameof(_randomPitch), true), Range(0, 2)]
        private float _pitch = 1;

        [SerializeField, ShowIf(nameof(_randomPitch), true), Range(0, 2), ValidateInput(nameof(ValidateMinPitch), "Min Pitch must be smaller than Max Pitch")]
        private float _minPitch = .5f;

        [SerializeField, ShowIf(nameof(_randomPitch), true), Range(0, 2), ValidateInput(nameof(ValidateMaxPitch), "Max Pitch must be larger than Min Pitch")]
        private float _maxPitch = 1.5f;

        /// <summary>
        /// In random mode each read draws again, so two reads can differ.
        /// </summary>
        public float Pitch => _randomPitch ? UnityEngine.Random.Range(_minPitch, _maxPitch) : _pitch;

        private bool ValidateMinPitch(float value) => value <= _maxPitch;
        private bool ValidateMaxPitch(float value) => value >= _minPitch;
    }
}
