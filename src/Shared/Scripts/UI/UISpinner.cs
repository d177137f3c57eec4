/*
 * Turns its transform about the local z axis by speed degrees every frame while spinning is on.
 * Start turns spinning on and Stop turns it off.
 */
using UnityEngine;

namespace Shared.Scripts.UI
{
    public class UISpinner : MonoBehaviour
    {

        bool _spin;

        public float speed = -10f;

        public void Start()
        {
            _spin = true;
        }

        public void Stop()
        {
            _spin = false;
        }

        void Update()
        {
            if (_spin)
            {
                transform.Rotate(Vector3.forward, speed);
            }
        }
        
    }
}
