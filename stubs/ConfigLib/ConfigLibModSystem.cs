// Stand-in for the ConfigLib mod system (not ConfigLib's code): it reads each mod's config file
// (ModConfig/<domain>.json, name compared without case) as that domain's config, raises ConfigsLoaded
// once every mod has started, and ChangeSetting does what ConfigLib's settings screen does: it writes
// the value into the mod's config file, then raises SettingChanged.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace ConfigLib;

public class ConfigLibModSystem : ModSystem
{
    // A list rather than a multicast delegate, so that handlers of any compatible delegate type
    // (an Action<string, object, object> added through reflection among them) are all called
    private readonly List<Action<string, IConfig, ISetting>> settingChangedHandlers = new();

    public event Action<string, IConfig, ISetting> SettingChanged
    {
        add { if (value != null) settingChangedHandlers.Add(value); }
        remove { settingChangedHandlers.Remove(value); }
    }

    public event Action ConfigsLoaded;

    public override void StartServerSide(ICoreServerAPI api) => ConfigsLoaded?.Invoke();

    public override void StartClientSide(ICoreClientAPI api) => ConfigsLoaded?.Invoke();

    public IConfig GetConfig(string domain)
    {
        var file = FindConfigFile(domain);
        return file == null ? null : new FileConfig(JObject.Parse(File.ReadAllText(file)));
    }

    public void ChangeSetting(string domain, string name, object value)
    {
        var file = FindConfigFile(domain) ?? throw new ArgumentException($"No config file for domain {domain}");
        var values = JObject.Parse(File.ReadAllText(file));
        values[name] = JToken.FromObject(value);
        File.WriteAllText(file, values.ToString(Formatting.Indented));

        var config = new FileConfig(values);
        var setting = config.Settings.First(s => s.InGui == name);
        foreach (var handler in settingChangedHandlers.ToList())
        {
            handler(domain, config, setting);
        }
    }

    private static string FindConfigFile(string domain)
    {
        if (!Directory.Exists(GamePaths.ModConfig)) return null;
        return Directory.GetFiles(GamePaths.ModConfig, "*.json")
            .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), domain, StringComparison.OrdinalIgnoreCase));
    }
}
