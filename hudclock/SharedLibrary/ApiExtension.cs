using System.IO;
using Vintagestory.API.Common;

namespace SharedLibrary
{
    /// <summary>
    /// The mods api extensions for loading a configuration file
    /// </summary>
    public static class ApiExtension
    {
        /// <summary>
        /// Loads a config file from the mods config folder.
        /// </summary>
        /// <typeparam name="TConfig">The config class</typeparam>
        /// <param name="api">The core api</param>
        /// <param name="filename">Just the filename of config file</param>
        /// <returns></returns>
        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename) where TConfig : new()
        {
            // Forwards with no subfolder and no world id, so the path is the bare filename.
            return api.LoadOrCreateModDataFile<TConfig>(filename, false);
        }

        /// <summary>
        /// Loads a config file from the mods config folder into a subFoldetr.
        /// </summary>
        /// <typeparam name="TConfig">The config class</typeparam>
        /// <param name="api">The core api</param>
        /// <param name="filename">Just the filename of config file</param>
        /// <param name="subFolder">Optional subfolder in the mods folder.</param>
        /// <returns></returns>
        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, string subFolder) where TConfig : new()
        {
            return api.LoadOrCreateModDataFile<TConfig>(filename, subFolder, false);
        }

        /// <summary>
        /// Loads a config file from the mods config folder and option a subsubfolder.
        /// </summary>
        /// <typeparam name="TConfig">The config class</typeparam>
        /// <param name="api">The core api</param>
        /// <param name="filename">Just the filename of config file</param>
        /// <param name="useWorldIdSubSubfolder">Use a subsubfolder with the worldid</param>
        /// <returns></returns>
        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, bool useWorldIdSubSubfolder) where TConfig : new()
        {
            // A null subfolder is skipped by the IsNullOrEmpty check below, so the path is world
            // id then filename.
            return api.LoadOrCreateModDataFile<TConfig>(filename, null, useWorldIdSubSubfolder);
        }

        /// <summary>
        /// Genral function for loading file from disk. Creates new 
        /// </summary>
        /// <typeparam name="TConfig">Data type to load</typeparam>
        /// <param name="api">The api</param>
        /// <param name="filename">The filename</param>
        /// <param name="subFolder">Optional and optional subfolder into mods folder</param>
        /// <param name="useWorldIdSubSubfolder">Option to use an adittional subfolder with the worldid</param>
        /// <returns></returns>
        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, string? subFolder, bool useWorldIdSubSubfolder) where TConfig : new()
        {
            // Path parts go in the order subfolder, world id, filename. For example, "hud" with
            // seed 12345 and "cfg.json" gives hud/12345/cfg.json, using the platform's separator.
            var pathToCreate = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(subFolder))
            {
                pathToCreate.Add(subFolder);
            }
            if (useWorldIdSubSubfolder)
            {
                // Requires api.World to be set. A null world id makes Path.Combine throw here,
                // before the try below, so the caller sees the exception.
                pathToCreate.Add(api.GetWorldId());
            }
            pathToCreate.Add(filename);
            var path = Path.Combine(pathToCreate.ToArray());

            TConfig data;
            try
            {
                // A null result falls through to the same default-and-store path as a load error.
                data = api.LoadModConfig<TConfig>(path);
                if (data != null)
                    return data;
            }
            catch (System.Exception)
            {
                // Only the filename is logged. The exception itself is discarded and replaced by a
                // fresh default.
                api.World.Logger.Event("Failed loading file {0}. Will initialize new one", filename);
            }

            // The default is written straight away so the next load finds a file. A failure in
            // this store is not caught and reaches the caller.
            data = new TConfig();
            api.StoreModConfig(data, path);
            return data;
        }

        /// <summary>
        /// Returns the world id of the world. Otherwise null
        /// </summary>
        /// <param name="api"></param>
        /// <returns></returns>
        public static string? GetWorldId(this ICoreAPI api)
        {
            // The world id is the seed as text, so worlds sharing a seed share a folder. It is
            // null when api or World is null.
            return api?.World?.Seed.ToString();
        }

        /// <summary>
        /// Saves the data file into mods folder.
        /// </summary>
        /// <typeparam name="TData">The data file type</typeparam>
        /// <param name="api">The api</param>
        /// <param name="filename">The filename to save into</param>
        /// <param name="data">The data</param>
        /// <param name="subFolder">Optional subfolder to save into</param>
        /// <param name="useWorldIdSubSubfolder">Option to save it into a worldid subfolder in the subfolder</param>
        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, string? subFolder, bool useWorldIdSubSubfolder) where TData : new()
        {
            // Builds the same layout as LoadOrCreateModDataFile, so a save lands where the
            // matching load reads.
            var pathToCreate = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(subFolder))
            {
                pathToCreate.Add(subFolder);
            }
            if (useWorldIdSubSubfolder)
            {
                pathToCreate.Add(api.GetWorldId());
            }
            pathToCreate.Add(filename);
            var path = Path.Combine(pathToCreate.ToArray());

            try
            {
                // Errors are logged and swallowed, so the caller gets no signal that nothing was
                // written.
                api.StoreModConfig(data, path);
            }
            catch (System.Exception saveError)
            {
                // Goes through LogRaw so braces in the path or exception text are not read as
                // format items.
                api.World.Logger.LogRaw(EnumLogType.Error, $"Failed save file ({path}), error {saveError}.");
            }
        }

        /// <summary>
        /// Saves the data file int mods folder
        /// </summary>
        /// <typeparam name="TData">The Data file type</typeparam>
        /// <param name="api">The core api</param>
        /// <param name="filename">The filename to save into mods folder</param>
        /// <param name="data">The data to save</param>
        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data) where TData : new()
        {
            api.SaveModDataFile(filename, data, null, false);
        }

        /// <summary>
        /// Saves the data file into mods folder
        /// </summary>
        /// <typeparam name="TData">The Data file type</typeparam>
        /// <param name="api">The core api</param>
        /// <param name="filename">The filename to save into mods folder</param>
        /// <param name="data">The data to save</param>
        /// <param name="subFolder">The subfolder to save into in mods folder</param>
        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, string subFolder) where TData : new()
        {
            api.SaveModDataFile(filename, data, subFolder, false);
        }

        /// <summary>
        /// Saves the data file into mods folder
        /// </summary>
        /// <typeparam name="TData">The Data file type</typeparam>
        /// <param name="api">The core api</param>
        /// <param name="filename">The filename to save into mods folder</param>
        /// <param name="data">The data to save</param>
        /// <param name="useWorldIdSubSubfolder">Should the file be saved in a worldid subfolder</param>
        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, bool useWorldIdSubSubfolder) where TData : new()
        {
            api.SaveModDataFile(filename, data, null, useWorldIdSubSubfolder);
        }

        /// <summary>
        /// Logs the message as it is, not as format string.
        /// </summary>
        /// <param name="logger">The logger</param>
        /// <param name="logType">The log type</param>
        /// <param name="message">The message</param>
        public static void LogRaw(this ILogger logger, EnumLogType logType, string message)
        {
            // The message is passed as an argument to a fixed "{0}" template, so braces inside it
            // are printed literally instead of parsed.
            logger.Log(logType, "{0}", message);
        }
    }
}
