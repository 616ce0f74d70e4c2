/*
 * Writes a list of text lines to a file under the game data path in ModData. The files sit in a
 * folder named after the current world's seed, so each world keeps its own copy.
 */
using System.Collections.Generic;
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace SharedLibrary
{
    public class PatchWriter
    {
        private string? GetWorldId(ICoreAPI api)
        {
            return api?.World?.Seed.ToString();
        }

        /// <summary>
        /// Creates the patch file in the "Vintagestory/Data/Moddata/worldId" folder.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="content"></param>
        /// <param name="api"></param>
        public void CreatePatchFile(string filename, List<string> content, ICoreAPI api)
        {
          
            // The world id is the world seed turned into text.
            var path = Path.Combine(GamePaths.DataPath, "ModData", GetWorldId(api), filename);

            // Creates any missing folders before the file is opened.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each list entry becomes one line. The using block flushes and closes the file once
            // every line is written.
            using (StreamWriter sw = new StreamWriter(path))
            {
                foreach (var line in content)
                {
                    sw.WriteLine(line);
                }
            }
        }
    }
}
