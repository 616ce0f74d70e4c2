// Starts the mods in the stand-in host as the game would, lets the player join, runs a few seconds of game time
// and prints what the mods showed and logged.
using Vintagestory.Host;

string dataPath = Path.Combine(Path.GetTempPath(), "vsmods-example");
// ConfigLib is loaded from the stubs folder together with the mods.
using var host = GameHost.Start(dataPath, GameHost.ModFolder("hudclock"), GameHost.ModFolder("galvolor"), GameHost.ModFolder("NorneRex"),
    GameHost.ModFolder("RoamingBees"), GameHost.ModFolder("stubs/ConfigLib"));
host.JoinPlayer();
// Runs five seconds of game time, so one-second tick listeners such as the storm HUD refresh fire
// several times.
host.Run(5);

Console.WriteLine("== Mods loaded ==");
// A mod without systems is counted as zero.
foreach (var mod in host.Mods) Console.WriteLine($"{mod.Info.ModID}: {mod.Systems?.Count ?? 0} mod system(s)");
Console.WriteLine($"Server world: {host.Server.World.BlockList.Count} block types, {host.Server.World.ItemList.Count} item types");
Console.WriteLine("== Clock HUD ==");
foreach (var line in host.DialogTexts("TimeDialog")) Console.WriteLine(line);
// OpenDialog may return null, and the empty collection then prints nothing.
foreach (var line in host.OpenDialog("TimeDialog")?.SingleComposer.Drawn ?? []) Console.WriteLine("drawn: " + line);
Console.WriteLine("== Log ==");
foreach (var line in host.Log) Console.WriteLine(line);
