/*
 * Shows a dialog object while a coroutine waits for a descendant to send a close or cancel message
 * up the hierarchy. RunDialog activates the object, yields every frame until HandleMessage clears
 * _active, hides it again, then yields the DialogResult as its final value, which a caller reads
 * from Current. CloseMsg carries a value into the result; CancelMsg gives Cancelled with a null
 * value.
 */
using System.Collections;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using AiUnity.Common.Patterns;
using Shared.Scripts;

public class DialogRoot : UnityEngine.MonoBehaviour, IGameMessageHandler
{
    public enum Result
    {
        Closed,
        Cancelled
    }

    public class DialogResult
    {
        public Result Result;
        public object Value;
    }

    private DialogResult _result;

    public class CloseMsg : IGameMessage
    {
        public object Value;

        public CloseMsg() { }
    }

    public class CancelMsg : IGameMessage
    {
        public CancelMsg() { }
    }

    [UnityEngine.SerializeField]
    private UnityEngine.GameObject _dialog;

    private bool _active;

    private NLogger _logger;
    private NLogger logger
    {
        get
        {
            _logger = _logger ?? NLogManager.Instance.GetLogger(this);
            return _logger;
        }
    }

    void Start()
    {
        _dialog.SetActive(false);
    }

    public IEnumerator RunDialog()
    {
        logger.Info("Starting dialog");
        // A result from a message that arrived before this run is discarded here, and _active is
        // set again.
        _result = new DialogResult();
        _active = true;
        _dialog.SetActive(true);

        while (_active)
        {
            yield return null;
        }

        _dialog.SetActive(false);

        yield return _result;
    }

    public bool HandleMessage(IGameMessage msg)
    {
        logger.Info("Got a message: " + msg);

        CloseMsg closeMsg = msg as CloseMsg;
        if (closeMsg != null)
        {
            _result = new DialogResult
            {
                Value = closeMsg.Value,
                Result = Result.Closed
            };
            _active = false;
            return true;
        }
        CancelMsg cancelMsg = msg as CancelMsg;
        if (cancelMsg != null)
        {
            _result = new DialogResult
            {
                Result = Result.Cancelled
            };
            _active = false;
            return true;
        }
        // Returning false lets SendMsgUp keep walking to higher ancestors.
        return false;
    }
}
