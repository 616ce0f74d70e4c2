/*
 * Registers the mod's trough block, item and block entity classes with the game, and applies every
 * Harmony patch in the assembly. Start runs on both server and client before assets load, so each
 * registration exists on both sides before block and item definitions are resolved. The
 * side-specific hooks only write a log line.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using HarmonyLib;

using galvolor.src.troughs;

namespace galvolor
{
    public class galvolorModSystem : ModSystem
    {
        // Called on server and client when the mod is loaded, before game assets are loaded.
        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            // PatchAll scans this assembly for Harmony patch attributes and applies them under the
            // id given here.
            var harmony = new Harmony("galvolor");
            harmony.PatchAll();
            
            // Each class name is the mod ID plus a suffix, and asset definitions must use that
            // exact string to bind to these types.
            api.RegisterBlockClass(Mod.Info.ModID + ".troughs", typeof(galvolor.src.troughs.troughs));
            api.RegisterItemClass(Mod.Info.ModID + ".basetrough", typeof(galvolor.src.troughs.basetrough));
            // Block entity classes are registered apart from block classes. sporetrough,
            // dirttrough and growntroughBE hold the per-position state of the trough blocks.
            api.RegisterBlockEntityClass(Mod.Info.ModID + ".sporetrough", typeof(galvolor.src.troughs.sporetrough));
            api.RegisterBlockEntityClass(Mod.Info.ModID + ".dirttrough", typeof(galvolor.src.troughs.dirttrough));
            api.RegisterBlockEntityClass(Mod.Info.ModID + ".growntroughBE", typeof(galvolor.src.troughs.growntroughBE));
            api.RegisterBlockClass(Mod.Info.ModID + ".growntrough", typeof(galvolor.src.troughs.growntrough));
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            api.Logger.Notification("Hello from template mod server side: " + Lang.Get("sellaza:hello"));
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            api.Logger.Notification("Hello from template mod client side: " + Lang.Get("sellaza:hello"));
        }
    }
}
