using UnityEngine;

namespace Game.UI.Gameplay
{
    /// <summary>
    /// Leans a card into the way it is moving, so a dragged or sliding card swings a little and
    /// settles when it stops. The tilt is laid on top of the card's own rotation and taken off again
    /// when disabled, which is why callers turn it off while tweens rotate the card.
    /// </summary>
    public class CardTilter : MonoBehaviour
    {
        [SerializeField] private float _tiltPerUnitSpeed = 0.02f;
        [SerializeField] private float _maxTilt = 20f;
        [SerializeField] private float _settleSpeed = 10f;

        private Vector3 _lastPosition;
        private Vector2 _tilt;
        private Quaternion _appliedTilt = Quaternion.identity;

        private void OnEnable()
        {
            _lastPosition = transform.position;
            _tilt = Vector2.zero;
            _appliedTilt = Quaternion.identity;
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f)
            {
                return;
            }

            Vector3 velocity = (transform.position - _lastPosition) / dt;
            _lastPosition = transform.position;

            // Moving right leans the top to the right (about y), moving up tips it back (about x).
            var target = new Vector2(
                Mathf.Clamp(velocity.y * _tiltPerUnitSpeed, -_maxTilt, _maxTilt),
                Mathf.Clamp(-velocity.x * _tiltPerUnitSpeed, -_maxTilt, _maxTilt));
            _tilt = Vector2.Lerp(_tilt, target, dt * _settleSpeed);

            Quaternion tilt = Quaternion.Euler(_tilt.x, _tilt.y, 0f);
            transform.localRotation = transform.localRotation * Quaternion.Inverse(_appliedTilt) * tilt;
            _appliedTilt = tilt;
        }

        private void OnDisable()
        {
            transform.localRotation = transform.localRotation * Quaternion.Inverse(_appliedTilt);
            _appliedTilt = Quaternion.identity;
            _tilt = Vector2.zero;
        }
    }
}
