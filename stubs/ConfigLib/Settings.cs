// Stand-in for ConfigLib's settings (not ConfigLib's code): one mod config file is one IConfig,
// each of its top-level values one ISetting, named by the config property it sets.
using Newtonsoft.Json.Linq;
using Vintagestory.API.Datastructures;

namespace ConfigLib;

public interface ISetting
{
    string InGui { get; }
    JsonObject Value { get; }
    void AssignSettingValue(object target);
}

public interface IConfig
{
    void AssignSettingsValues(object target);
}

public class Setting : ISetting
{
    public Setting(string name, JToken value)
    {
        InGui = name;
        Value = new JsonObject(value);
    }

    public string InGui { get; }
    public JsonObject Value { get; }

    // Sets the target's property of this setting's name, converted to the property's type
    public void AssignSettingValue(object target)
    {
        var property = target?.GetType().GetProperty(InGui);
        if (property == null || !property.CanWrite) return;
        property.SetValue(target, Value.Token.ToObject(property.PropertyType));
    }
}

public class FileConfig : IConfig
{
    public FileConfig(JObject values)
    {
        Settings = values.Properties().Select(p => (ISetting)new Setting(p.Name, p.Value)).ToList();
    }

    public IEnumerable<ISetting> Settings { get; }

    public void AssignSettingsValues(object target)
    {
        foreach (var setting in Settings) setting.AssignSettingValue(target);
    }
}
