// Stand-in for BepInEx 5's logging: ManualLogSource sends each line to every listener in
// Logger.Listeners (the host adds one that prints).
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }
        public LogEventArgs(object data, LogLevel level, ILogSource source) { Data = data; Level = level; Source = source; }
        public override string ToString() => "[" + Level + ":" + Source.SourceName + "] " + Data;
    }

    public interface ILogSource { string SourceName { get; } }
    public interface ILogListener { void LogEvent(object sender, LogEventArgs eventArgs); }

    public class ManualLogSource : ILogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void Log(LogLevel level, object data)
        {
            var e = new LogEventArgs(data, level, this);
            foreach (ILogListener l in Logger.Listeners.ToArray()) l.LogEvent(this, e);
        }
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }

    public static class Logger
    {
        public static List<ILogListener> Listeners { get; } = new List<ILogListener>();
        /// <summary>
        /// BepInEx also adds the new source to Logger.Sources; this one only creates it.
        /// </summary>
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
