/*
 * Extension that passes a message up a GameObject's ancestors, nearest first, until a handler
 * accepts it. The sender itself is never asked; at each parent its IGameMessageHandler components
 * are tried in order and Any stops at the first that returns true. Reaching the root without
 * acceptance logs a warning and returns false.
 */
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using UnityEngine;
using System.Linq;

namespace Shared.Scripts
{
    public static class GameMessage
    {
        private static NLogger _logger;
        private static NLogger logger
        {
            get
            {
                _logger = _logger ?? NLogManager.Instance.GetLogger("GameMessage");
                return _logger;
            }
        }

        public static bool SendMsgUp(this GameObject obj, IGameMessage msg)
        {
            var parent = obj;
            while (parent.transform.parent != null)
            {
                parent = parent.transform.parent.gameObject;
                var handlers = parent.GetComponents<IGameMessageHandler>();
                var success = handlers.Any(handler => handler.HandleMessage(msg));
                if (success) return true;
            }

            logger.Warn("Failed to find handler for message: " + msg.GetType().Name);
            return false;
        }
    }
}
