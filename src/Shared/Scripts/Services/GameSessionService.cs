/*
 * Gives each app session a random GUID and renews it when a suspension lasts longer than the
 * configured limit. After a renewal it runs the registered callbacks in list order. Initialize
 * must run before SessionId or SessionIdHash is read.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Game;
using Game.Scenes;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
    public class GameSessionService : IInitializable, ISuspendHandler, IResumeHandler
    {
        public List<Action> OnSessionRegenerate = new List<Action>();
        
        [Inject]
        private PubSubService _pubSub;
        public string SessionId { get; private set; }
        /// <summary>
        /// Reading this before Initialize has set SessionId fails, because the hash walks the
        /// string's length.
        /// </summary>
        public uint SessionIdHash => DJBHash(SessionId);

        private int signoutCount = 0;
        /// <summary>
        /// Appends the sign-out count, so the same session gives "&lt;guid&gt;0" and then
        /// "&lt;guid&gt;1" after one sign-out.
        /// </summary>
        public string SigninSessionId => SessionId + signoutCount;
        
        private float _suspendTime;

        private NLogger _logger = null;

        private NLogger logger
        {
            get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
        }

        private void GenerateSessionId()
        {
            SessionId = Guid.NewGuid().ToString();
            logger.Info("New session ID: " + SessionId);
        }

        public void Initialize()
        {
            GenerateSessionId();
        }

        public void OnSignOut()
        {
            signoutCount += 1;
        }
        public void OnSuspend()
        {
            _suspendTime = Time.realtimeSinceStartup;
        }

        public void OnResume()
        {
            var suspensionDuration = Time.realtimeSinceStartup - _suspendTime;
            // Times are taken from realtimeSinceStartup, so the gap is measured in seconds of real
            // time.
            if (suspensionDuration > LoveLetterGlobalSettings.SessionRenewalTimeLimit)
            {
                GenerateSessionId();

                foreach (var act in OnSessionRegenerate)
                {
                    act();
                }
            }

            // Resume is announced on the boot channel only on device builds.
            if (!CalmeFenGlobalSettings.platformInfo.isStandalone && !CalmeFenGlobalSettings.platformInfo.isEditor)
            {
                _pubSub.Publish(CalmeFenChannels.Boot, new BootSceneRoot.BootMessage("resume"));
            }
        }
        
        private static uint DJBHash(string str)
        {
            uint hash = 5381;
 
            for (int i = 0; i < str.Length; i++)
            {
                // Computes hash × 33 plus the character truncated to a byte, wrapping in uint.
                // Example: "a" gives 5381 × 33 + 97 = 177670.
                hash = (hash << 5) + hash + ((byte)str[i]);
            }
 
            return hash;
        }
    }
}
