using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
    /// <summary>
    /// Watches the engine log from the moment it is created. Each logged exception goes to the
    /// registered callbacks and to every bound IExceptionLogger; errors, assertions and warnings
    /// go to the loggers as breadcrumbs. Log lines may arrive on any thread, so they are queued
    /// and handed on from Tick, on the main thread, in the order they were logged.
    /// </summary>
    public class ExceptionService : ITickable, IDisposable
    {
        public class LoggedException
        {
            public string Name;
            public string Reason;
            public string StackTrace;
        }

        private class Entry
        {
            public LogType Type;
            public string Condition;
            public string StackTrace;
        }

        [Inject] private List<IExceptionLogger> _exceptionLoggers = null;

        private readonly List<Action<LoggedException>> _callbacks = new List<Action<LoggedException>>();
        private readonly Queue<Entry> _pending = new Queue<Entry>();

        private NLogger _logger = null;

        private NLogger logger
        {
            get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
        }

        public ExceptionService()
        {
            Application.logMessageReceivedThreaded += OnLogMessage;
        }

        public void RegisterCallback(Action<LoggedException> callback)
        {
            if (!_callbacks.Contains(callback))
            {
                _callbacks.Add(callback);
            }
        }

        public void DeregisterCallback(Action<LoggedException> callback)
        {
            _callbacks.Remove(callback);
        }

        private void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Log)
            {
                return;
            }

            lock (_pending)
            {
                _pending.Enqueue(new Entry { Type = type, Condition = condition ?? string.Empty, StackTrace = stackTrace ?? string.Empty });
            }
        }

        public void Tick()
        {
            while (true)
            {
                Entry entry;
                lock (_pending)
                {
                    if (_pending.Count == 0)
                    {
                        return;
                    }
                    entry = _pending.Dequeue();
                }

                if (entry.Type == LogType.Exception)
                {
                    Report(ToLoggedException(entry));
                }
                else
                {
                    foreach (var exceptionLogger in Loggers)
                    {
                        exceptionLogger.AddBreadcrumb(entry.Type + ": " + entry.Condition);
                    }
                }
            }
        }

        private IEnumerable<IExceptionLogger> Loggers
        {
            get { return _exceptionLoggers ?? new List<IExceptionLogger>(); }
        }

        /// <summary>
        /// The engine logs an exception as "Type: message", for example
        /// "NullReferenceException: Object reference not set to an instance of an object".
        /// </summary>
        private static LoggedException ToLoggedException(Entry entry)
        {
            var separator = entry.Condition.IndexOf(": ", StringComparison.Ordinal);
            return new LoggedException
            {
                Name = separator < 0 ? entry.Condition : entry.Condition.Substring(0, separator),
                Reason = separator < 0 ? string.Empty : entry.Condition.Substring(separator + 2),
                StackTrace = entry.StackTrace
            };
        }

        /// <summary>
        /// A callback or logger that throws is logged and skipped, so one failure does not hide
        /// the exception from the others (nor log a new exception for every one it reports).
        /// </summary>
        private void Report(LoggedException e)
        {
            foreach (var exceptionLogger in Loggers)
            {
                try
                {
                    exceptionLogger.LogException(e.Name, e.Reason, e.StackTrace);
                }
                catch (Exception failure)
                {
                    logger.Warn("Exception logger " + exceptionLogger.GetType().Name + " failed: " + failure.Message);
                }
            }

            foreach (var callback in _callbacks.ToArray())
            {
                try
                {
                    callback(e);
                }
                catch (Exception failure)
                {
                    logger.Warn("Exception callback failed: " + failure.Message);
                }
            }
        }

        public void Dispose()
        {
            Application.logMessageReceivedThreaded -= OnLogMessage;
        }
    }
}
