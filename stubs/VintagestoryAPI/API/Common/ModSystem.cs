// Stand-in for the Vintage Story API (not the game): mod systems, mods and the logger.
using Vintagestory.API.Client;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common
{
    public abstract partial class ModSystem
    {
        public Mod Mod { get; internal set; }

        public virtual bool ShouldLoad(EnumAppSide forSide) => true;
        public virtual bool ShouldLoad(ICoreAPI api) => ShouldLoad(api.Side);
        public virtual double ExecuteOrder() => 0.1;
        public virtual void StartPre(ICoreAPI api) { }
        public virtual void Start(ICoreAPI api) { }
        public virtual void AssetsLoaded(ICoreAPI api) { }
        public virtual void StartServerSide(ICoreServerAPI api) { }
        public virtual void StartClientSide(ICoreClientAPI api) { }
        public virtual void Dispose() { }
    }

    public partial class ModInfo
    {
        public string ModID { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Side { get; set; }
    }

    public partial class Mod
    {
        public ModInfo Info { get; internal set; }
        public ILogger Logger { get; internal set; }
        public string FolderPath { get; internal set; }
        public IReadOnlyCollection<ModSystem> Systems { get; internal set; }
    }

    public enum EnumLogType { Event, VerboseDebug, Debug, Notification, Warning, Error }

    public partial interface ILogger
    {
        void Log(EnumLogType logType, string format, params object[] args);
        void Notification(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Error(string format, params object[] args);
        void Error(Exception e);
        void Debug(string format, params object[] args);
        void VerboseDebug(string format, params object[] args);
        void Event(string format, params object[] args);
    }

    /// <summary>Keeps every line it is given (prefixed by its source) in a shared list, so the host can print and tests read it.</summary>
    public partial class Logger : ILogger
    {
        private readonly string prefix;
        public List<string> Lines { get; }

        public Logger(string prefix, List<string> lines) { this.prefix = prefix; Lines = lines; }

        public void Log(EnumLogType logType, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            lock (Lines) Lines.Add($"[{prefix} {logType}] {message}");
        }

        public void Notification(string format, params object[] args) => Log(EnumLogType.Notification, format, args);
        public void Warning(string format, params object[] args) => Log(EnumLogType.Warning, format, args);
        public void Error(string format, params object[] args) => Log(EnumLogType.Error, format, args);
        public void Error(Exception e) => Log(EnumLogType.Error, "{0}", e);
        public void Debug(string format, params object[] args) => Log(EnumLogType.Debug, format, args);
        public void VerboseDebug(string format, params object[] args) => Log(EnumLogType.VerboseDebug, format, args);
        public void Event(string format, params object[] args) => Log(EnumLogType.Event, format, args);
    }
}
