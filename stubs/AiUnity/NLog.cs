// Stand-in for AiUnity's NLog wrapper (AiUnity.NLog.Core): loggers handing their lines to the real NLog, written to standard error.
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Patterns;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace AiUnity.NLog.Core
{
    /// <summary>
    /// Gives out loggers named after their owner's type (or the given name). The level is Info unless
    /// the environment variable STUBS_LOG_LEVEL names another NLog level (Trace, Debug, Warn, Error, Fatal, Off).
    /// </summary>
    public class NLogManager : Singleton<NLogManager>
    {
        readonly LogFactory _factory;
        readonly Dictionary<string, NLogger> _loggers = new Dictionary<string, NLogger>();

        public NLogManager()
        {
            _factory = new LogFactory();
            var config = new LoggingConfiguration(_factory);
            var target = new ConsoleTarget("stderr")
            {
                StdErr = true,
                AutoFlush = true,
                Layout = "${level:uppercase=true} ${logger}: ${message}",
            };
            config.AddTarget(target);
            config.AddRule(ReadLevel(), LogLevel.Fatal, target);
            _factory.Configuration = config;
        }

        static LogLevel ReadLevel()
        {
            var text = Environment.GetEnvironmentVariable("STUBS_LOG_LEVEL");
            if (string.IsNullOrWhiteSpace(text)) return LogLevel.Info;
            try { return LogLevel.FromString(text.Trim()); }
            catch (ArgumentException) { return LogLevel.Info; }
        }

        public NLogger GetLogger(string name)
        {
            name = string.IsNullOrEmpty(name) ? "Default" : name;
            lock (_loggers)
            {
                if (!_loggers.TryGetValue(name, out var logger))
                    _loggers[name] = logger = new NLogger(_factory.GetLogger(name));
                return logger;
            }
        }

        /// <summary>A logger named after the owner's type.</summary>
        public NLogger GetLogger(object owner)
        {
            if (owner is string s) return GetLogger(s);
            if (owner is Type t) return GetLogger(TypeName(t));
            return GetLogger(owner == null ? "Default" : TypeName(owner.GetType()));
        }

        static string TypeName(Type t)
        {
            var name = t.FullName ?? t.Name;
            if (!t.IsGenericType) return name.Replace('+', '.');
            name = (t.GetGenericTypeDefinition().FullName ?? t.Name).Replace('+', '.');
            int tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            return name + "<" + string.Join(",", t.GetGenericArguments().Select(a => a.Name)) + ">";
        }
    }

    /// <summary>One named logger; each method takes the finished message text.</summary>
    public class NLogger
    {
        readonly Logger _logger;
        internal NLogger(Logger logger) { _logger = logger; }

        public string Name => _logger.Name;
        public void Trace(string message) => _logger.Trace(message);
        public void Debug(string message) => _logger.Debug(message);
        public void Info(string message) => _logger.Info(message);
        public void Warn(string message) => _logger.Warn(message);
        public void Error(string message) => _logger.Error(message);
        public void Fatal(string message) => _logger.Fatal(message);
        public void Assert(bool condition, string message) { if (!condition) _logger.Error(message); }
        public bool IsDebugEnabled => _logger.IsDebugEnabled;
        public bool IsInfoEnabled => _logger.IsInfoEnabled;
    }
}

namespace AiUnity.NLog.Unity { internal static class NamespaceMarker { } }
