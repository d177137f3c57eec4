using System.Collections.Generic;
using AiUnity.NLog.Core;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
    /// <summary>
    /// Turns the engine's pause and focus messages into suspend and resume calls on every bound
    /// ISuspendHandler and IResumeHandler. The application is suspended when it is paused or loses
    /// focus, and resumed when it is back and has focus again; each suspend is followed by one
    /// resume, however many messages arrive.
    /// </summary>
    public class ApplicationLifecycleService : MonoBehaviour
    {
        [Inject] private List<ISuspendHandler> _suspendHandlers = null;
        [Inject] private List<IResumeHandler> _resumeHandlers = null;

        private bool _paused;
        private bool _unfocused;
        private bool _suspended;

        private NLogger _logger = null;

        private NLogger logger
        {
            get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            _paused = pauseStatus;
            UpdateState();
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            _unfocused = !hasFocus;
            UpdateState();
        }

        private void UpdateState()
        {
            bool suspend = _paused || _unfocused;
            if (suspend == _suspended)
            {
                return;
            }

            _suspended = suspend;
            if (suspend)
            {
                logger.Info("Application suspended");
                if (_suspendHandlers == null) return;
                foreach (var handler in _suspendHandlers)
                {
                    handler.OnSuspend();
                }
            }
            else
            {
                logger.Info("Application resumed");
                if (_resumeHandlers == null) return;
                foreach (var handler in _resumeHandlers)
                {
                    handler.OnResume();
                }
            }
        }
    }
}
