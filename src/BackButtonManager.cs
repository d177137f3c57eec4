/*
 * Keeps a stack of back-button handlers and, on each Zenject tick, runs the top one when Escape is
 * released while enabled is true. Push reports the handler's target to the SceneDirector as a
 * shown dialog before stacking it, and Pop reports it hidden before removing it. Clear and
 * ClearUntil drop entries without reporting anything to the director.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Shared.Scripts.Services;

public class BackButtonManager : ITickable
{
    private static NLogger _logger;
    private static NLogger logger
    {
        get
        {
            _logger = _logger ?? NLogManager.Instance.GetLogger("back");
            return _logger;
        }
    }
    [Inject]
    private SceneDirector _director;

    public bool enabled = true;

    Stack<Action> _actions = new Stack<Action>();

    public void Tick()
    {
        // GetKeyUp is true only on the frame of release, so one press runs one handler, which
        // stays stacked until something pops it.
        if (Input.GetKeyUp(KeyCode.Escape) && enabled && _actions.Count > 0)
        {
            _actions.Peek()();
        }
    }

    public void Push(Action action)
    {
        _director.OnDialogShown(action.Target);
        _actions.Push(action);
    }

    public void Pop(Action action, bool success = false)
    {
        if (_actions.Count > 0)
        {
            // Delegate equality compares target and method, so a fresh delegate for the same
            // method still matches; a match below the top is only logged.
            if(_actions.Peek().Equals(action))
            {
                _director.OnDialogHid(action.Target, success);
                _actions.Pop();
                return;
            }
        }

        logger.Warn(action.Target.GetType().Name + "." + action.Method.Name + " could not be popped");
    }

    public bool ContainsAction(Action action)
    {
        return _actions.Contains(action);
    }

    public void Clear()
    {
        _actions.Clear();
    }

    public void ClearUntil(Action action)
    {
        if (!ContainsAction(action))
        {
            logger.Error("Could not clear until " + action.Target.GetType().Name + "." + action.Method.Name);
            return;
        }

        // Entries above the given action are discarded and it stays on top.
        while (_actions.Peek() != action)
        {
            _actions.Pop();
        }
    }
}
