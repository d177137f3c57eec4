/*
 * Keeps at most one pending game invite. A new invite replaces the unclaimed one and logs the
 * replacement, and claiming hands the id over once and then clears the slot.
 */
using AiUnity.NLog.Core;
using Zenject;

namespace Shared.Scripts.Services
{
    public class GameInviteService
    {
        private NLogger _logger = null;

        private NLogger logger
        {
            get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
        }

        private string _currentInvite = null;
        
        public void AddInvite(string gameId)
        {
            if (_currentInvite != null)
            {
                logger.Info("Pending game invite unclaimed: " + _currentInvite + " replacing with new invite: " + gameId);
            }
            _currentInvite = gameId;
        }

        public bool InviteAvailable => _currentInvite != null;

        /// <summary>
        /// Returns null when nothing is pending; a second claim after a successful one also returns
        /// null.
        /// </summary>
        public string ClaimInvite()
        {
            var invite = _currentInvite;
            _currentInvite = null;
            return invite;
        }
    }
}
