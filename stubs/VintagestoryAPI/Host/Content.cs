// The stand-in host (not the game): class registries, asset folders, and blocks and items built from the mods' JSON.
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.Host
{
    public partial class ClassRegistry
    {
        public Dictionary<string, Type> Blocks { get; } = new();
        public Dictionary<string, Type> Items { get; } = new();
        public Dictionary<string, Type> BlockEntities { get; } = new();
        public Dictionary<string, Type> BlockBehaviors { get; } = new();
        public Dictionary<string, Type> BlockEntityBehaviors { get; } = new();
    }

    public partial class HostAsset : IAsset
    {
        public AssetLocation Location { get; init; }
        public byte[] Data { get; init; }
        public string ToText() => Encoding.UTF8.GetString(Data);
        public T ToObject<T>() => JsonConvert.DeserializeObject<T>(ToText());
    }

    /// <summary>Assets of every domain: the files under each mod folder's assets/&lt;domain&gt;/ and the stand-in's own assets.</summary>
    public partial class HostAssetManager : IAssetManager
    {
        /// <summary>Asset roots: (domain, folder) pairs, in load order.</summary>
        public List<(string Domain, string Folder)> Roots { get; } = new();

        public void AddAssetsFolder(string assetsFolder)
        {
            if (!Directory.Exists(assetsFolder)) return;
            foreach (var dir in Directory.GetDirectories(assetsFolder).OrderBy(d => d))
            {
                Roots.Add((Path.GetFileName(dir).ToLowerInvariant(), dir));
            }
        }

        public IAsset Get(AssetLocation location) => TryGet(location) ?? throw new FileNotFoundException("Asset not found: " + location);

        /// <summary>
        /// The loadAsset argument is ignored: the file's bytes are always read. In the game,
        /// passing false leaves the asset's data unloaded.
        /// </summary>
        public IAsset TryGet(AssetLocation location, bool loadAsset = true)
        {
            foreach (var (domain, folder) in Roots.Where(r => r.Domain == location.Domain))
            {
                string path = Path.Combine(folder, location.Path);
                if (File.Exists(path)) return new HostAsset { Location = location, Data = File.ReadAllBytes(path) };
            }
            return null;
        }

        /// <summary>All JSON files below category (e.g. "blocktypes") of every domain, keyed by their location.</summary>
        public List<(AssetLocation Location, JToken Json)> GetJsonFiles(string category)
        {
            var files = new List<(AssetLocation, JToken)>();
            foreach (var (domain, folder) in Roots)
            {
                string dir = Path.Combine(folder, category);
                if (!Directory.Exists(dir)) continue;
                foreach (var file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string rel = Path.GetRelativePath(folder, file).Replace('\\', '/');
                    files.Add((new AssetLocation(domain, rel), JToken.Parse(File.ReadAllText(file))));
                }
            }
            return files;
        }
    }

    /// <summary>Builds block and item types as the game does: JSON files, patched by the mods' patches, expanded over their variant groups.</summary>
    public static partial class ContentLoader
    {
        public static void Load(HostWorld world, ClassRegistry classes, HostAssetManager assets)
        {
            var blockFiles = assets.GetJsonFiles("blocktypes");
            var itemFiles = assets.GetJsonFiles("itemtypes");
            ApplyPatches(assets, blockFiles.Concat(itemFiles).ToList(), world.Logger);

            world.BlockList.Clear();
            world.ItemList.Clear();
            world.ByCode.Clear();
            var air = new Block { Code = new AssetLocation("game", "air"), SideSolid = new bool[6], SelectionBoxes = Array.Empty<API.MathTools.Cuboidf>() };
            Register(world, air);
            foreach (var (location, json) in blockFiles)
            {
                foreach (var type in Types(json))
                    foreach (var (code, variant) in Expand(location.Domain, (JObject)type))
                        Register(world, CreateBlock(world, classes, (JObject)type, code, variant));
            }
            foreach (var (location, json) in itemFiles)
            {
                foreach (var type in Types(json))
                    foreach (var (code, variant) in Expand(location.Domain, (JObject)type))
                        Register(world, CreateItem(world, classes, (JObject)type, code, variant));
            }
            foreach (var block in world.BlockList) block.OnLoaded(world.Api);
            foreach (var item in world.ItemList) item.OnLoaded(world.Api);
        }

        /// <summary>A file holds one object or an array of them.</summary>
        private static IEnumerable<JToken> Types(JToken json) => json is JArray arr ? arr.Children() : new[] { json };

        private static void Register(HostWorld world, CollectibleObject collectible)
        {
            if (collectible is Block block) { block.BlockId = world.BlockList.Count; world.BlockList.Add(block); }
            else { collectible.Id = world.ItemList.Count + 1; world.ItemList.Add((Item)collectible); }
            world.ByCode[collectible.Code] = collectible;
        }

        /// <summary>Every combination of the variant groups' states, in group order: code-state1-state2...</summary>
        private static IEnumerable<(AssetLocation, VariantDictionary)> Expand(string domain, JObject type)
        {
            var combos = new List<(string Path, VariantDictionary Variant)> { (type["code"].ToString(), new VariantDictionary()) };
            // Each group's states are always multiplied together here. The game also supports
            // other combine modes, states loaded from properties, and allowedVariants or
            // skipVariants filters, none of which are read here.
            foreach (var group in type["variantgroups"]?.Children() ?? Enumerable.Empty<JToken>())
            {
                string groupCode = group["code"].ToString();
                combos = combos.SelectMany(c => group["states"].Select(state =>
                {
                    var variant = new VariantDictionary();
                    foreach (var kv in c.Variant) variant[kv.Key] = kv.Value;
                    variant[groupCode] = state.ToString();
                    return (c.Path + "-" + state, variant);
                })).ToList();
            }
            return combos.Select(c => (new AssetLocation(domain, c.Path), c.Variant));
        }

        /// <summary>The value of a property, or of its "...ByType" form whose wildcard key matches the code.</summary>
        private static JToken Resolve(JObject type, string property, AssetLocation code)
        {
            if (type[property] is JToken direct) return direct;
            if (type[property + "ByType"] is not JObject byType) return null;
            foreach (var (pattern, value) in byType)
            {
                string key = pattern.Contains(':') ? pattern.Substring(pattern.IndexOf(':') + 1) : pattern;
                if (Regex.IsMatch(code.Path, "^" + Regex.Escape(key).Replace("\\*", ".*") + "$")) return value;
            }
            return null;
        }

        private static T Instantiate<T>(HostWorld world, Dictionary<string, Type> registry, string className) where T : CollectibleObject, new()
        {
            if (className == null) return new T();
            if (registry.TryGetValue(className, out var type)) return (T)Activator.CreateInstance(type);
            world.Logger.Error("No class registered under '{0}'", className);
            return new T();
        }

        /// <summary>
        /// Only code, variant, class, attributes, tool and maxstacksize are filled in. The game
        /// reads many more properties from a type file, such as textures, drops and creative
        /// inventory entries.
        /// </summary>
        private static void Fill(CollectibleObject c, JObject type, AssetLocation code, VariantDictionary variant)
        {
            c.Code = code;
            c.Variant = variant;
            c.Class = Resolve(type, "class", code)?.ToString();
            c.Attributes = Resolve(type, "attributes", code) is JToken attributes ? new JsonObject(attributes) : null;
            if (Resolve(type, "tool", code) is JToken tool) c.Tool = Enum.Parse<EnumTool>(tool.ToString(), true);
            if (Resolve(type, "maxstacksize", code) is JToken max) c.MaxStackSize = max.Value<int>();
        }

        private static Block CreateBlock(HostWorld world, ClassRegistry classes, JObject type, AssetLocation code, VariantDictionary variant)
        {
            var block = Instantiate<Block>(world, classes.Blocks, Resolve(type, "class", code)?.ToString());
            Fill(block, type, code, variant);
            block.EntityClass = Resolve(type, "entityClass", code)?.ToString();
            if (Resolve(type, "shape", code)?["base"] is JToken shapeBase) block.Shape = new CompositeShape { Base = AssetLocation.Create(shapeBase.ToString(), code.Domain) };
            // Only the "all" key of sideSolid is read. Per-face keys such as "up" or "north",
            // which the game applies to single faces, are ignored.
            if (Resolve(type, "sideSolid", code) is JObject sideSolid && sideSolid["all"] != null)
            {
                block.SideSolid = Enumerable.Repeat(sideSolid["all"].Value<bool>(), 6).ToArray();
            }
            var behaviors = new List<BlockBehavior>();
            foreach (var json in Resolve(type, "behaviors", code)?.Children() ?? Enumerable.Empty<JToken>())
            {
                string name = json["name"].ToString();
                if (!classes.BlockBehaviors.TryGetValue(name, out var behaviorType))
                {
                    world.Logger.Error("No block behavior class registered under '{0}'", name);
                    continue;
                }
                var behavior = (BlockBehavior)Activator.CreateInstance(behaviorType, block);
                behavior.Initialize(new JsonObject(json["properties"] ?? new JObject()));
                behaviors.Add(behavior);
            }
            block.BlockBehaviors = behaviors.ToArray();
            block.BlockEntityBehaviors = (Resolve(type, "entityBehaviors", code)?.Children() ?? Enumerable.Empty<JToken>())
                .Select(json => new JsonObject(json)).ToList();
            return block;
        }

        private static Item CreateItem(HostWorld world, ClassRegistry classes, JObject type, AssetLocation code, VariantDictionary variant)
        {
            var item = Instantiate<Item>(world, classes.Items, Resolve(type, "class", code)?.ToString());
            Fill(item, type, code, variant);
            return item;
        }

        /// <summary>Applies every domain's patches ("add" on a JSON path: the mods' patches use no other op) to the type files they name.</summary>
        private static void ApplyPatches(HostAssetManager assets, List<(AssetLocation Location, JToken Json)> files, ILogger logger)
        {
            foreach (var (patchLocation, patchFile) in assets.GetJsonFiles("patches"))
            {
                foreach (JObject patch in Types(patchFile))
                {
                    // Patches with other ops, such as replace or remove, are skipped here without
                    // any warning, although the game applies them. Fields such as enabled, side or
                    // dependsOn, which the game honours, are not read, so every add patch is
                    // applied.
                    if (patch["op"].ToString().ToLowerInvariant() != "add") continue;
                    var target = AssetLocation.Create(patch["file"].ToString(), patchLocation.Domain);
                    if (!target.Path.EndsWith(".json")) target.Path += ".json";
                    var file = files.FirstOrDefault(f => f.Location == target);
                    if (file.Json == null)
                    {
                        logger.Warning("Patch {0}: file {1} not found", patchLocation, target);
                        continue;
                    }
                    foreach (var type in Types(file.Json))
                    {
                        ApplyAdd(type, patch["path"].ToString(), patch["value"]);
                    }
                }
            }
        }

        /// <summary>Adds value at path, creating the objects and arrays on the way; "-" appends to an array.</summary>
        private static void ApplyAdd(JToken root, string path, JToken value)
        {
            var parts = path.Trim('/').Split('/');
            JToken parent = root;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                var next = parent is JArray a ? a[int.Parse(parts[i])] : parent[parts[i]];
                if (next == null) parent[parts[i]] = next = parts[i + 1] == "-" || int.TryParse(parts[i + 1], out _) ? new JArray() : new JObject();
                parent = next;
            }
            string last = parts[^1];
            if (parent is JArray array)
            {
                if (last == "-") array.Add(value.DeepClone()); else array.Insert(int.Parse(last), value.DeepClone());
            }
            else parent[last] = value.DeepClone();
        }
    }
}
