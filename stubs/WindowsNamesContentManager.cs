// Stand-in for how XNA's ContentManager found assets on Windows: asset names written with '\', a leading
// root folder ("Content\Textures\...") and folder or file names whose case differs from the files. Each
// name resolves to its one .xnb file under the root folder, matched without regard to case.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DorteNia.Utilities
{
    public class WindowsNamesContentManager : ContentManager
    {
        public WindowsNamesContentManager(IServiceProvider services) : base(services) { }

        protected override Stream OpenStream(string assetName)
        {
            string[] parts = assetName.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            int first = parts.Length > 1 && string.Equals(parts[0], RootDirectory, StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            string path = Path.Combine(AppContext.BaseDirectory, RootDirectory);
            for (int i = first; i < parts.Length; i++)
            {
                string name = i == parts.Length - 1 ? parts[i] + ".xnb" : parts[i];
                string match = null;
                if (Directory.Exists(path))
                {
                    foreach (string entry in Directory.EnumerateFileSystemEntries(path))
                    {
                        if (string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase)) { match = entry; break; }
                    }
                }
                if (match == null) throw new ContentLoadException("The content file was not found: " + assetName);
                path = match;
            }
            return File.OpenRead(path);
        }
    }
}
