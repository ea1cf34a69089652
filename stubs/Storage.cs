// Small working replacement for Microsoft.Xna.Framework.Storage: a StorageDevice per controller whose
// containers are real folders on this machine, one per controller and container name, under the folder
// that the environment variable DORTENIA_STORAGE names (by default DorteNia under the user's local
// application data folder).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        readonly PlayerIndex player;

        public StorageDevice(PlayerIndex player) { this.player = player; }

        public bool IsConnected { get { return true; } }

        public static string RootFolder
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("DORTENIA_STORAGE");
                return string.IsNullOrEmpty(root)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorteNia")
                    : root;
            }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Directory.CreateDirectory(Path.Combine(RootFolder, "Player" + ((int)player + 1), titleName)).FullName);
        }
    }

    public class StorageContainer : IDisposable
    {
        public StorageContainer(string path) { Path = path; }

        public string Path { get; private set; }

        public void Dispose() { }
    }
}
