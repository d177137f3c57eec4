using AiUnity.NLog.Core;
using Facepunch.Steamworks;
using Zenject;

namespace Shared.Scripts.Services
{
    /// <summary>
    /// Connects to the Steam client at start and runs its callbacks every frame. Without a running
    /// Steam client the game goes on without it: no friends and no client id.
    /// </summary>
    public class SteamService : IInitializable, ITickable, IFirstPartyService
    {
        private Client _client;

        private NLogger _logger = null;

        private NLogger logger
        {
            get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
        }

        /// <summary>
        /// The Steam connection, or null when Steam is not running.
        /// </summary>
        public Client Client
        {
            get { return _client; }
        }

        public void Initialize()
        {
            logger.Info("Starting Steam for app " + LoveLetterGlobalSettings.SteamAppID);
            var client = new Client(LoveLetterGlobalSettings.SteamAppID);
            if (!client.IsValid)
            {
                logger.Warn("Steam is not running; carrying on without it");
                client.Dispose();
                return;
            }

            _client = client;
            logger.Info("Steam user " + _client.Username + " (" + _client.SteamId + ")");
        }

        public void Tick()
        {
            if (_client != null)
            {
                _client.Update();
            }
        }

        public string GetClientId()
        {
            return _client != null ? _client.SteamId.ToString() : null;
        }
    }
}
