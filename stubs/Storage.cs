/*
 * Stand-in for Microsoft.Xna.Framework.Storage, which MonoGame does not have. It holds only the members
 * the game calls: a storage device is always connected, and each container it opens is a real folder
 * <device root>/<title name> on disk, created on demand and kept when the container is disposed.
 */
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private string root;

        internal StorageDevice(string root)
        {
            this.root = root;
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            string folder = System.IO.Path.Combine(root, titleName);
            Directory.CreateDirectory(folder);
            return new StorageContainer(folder);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private string path;
        private bool disposed;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        public string Path
        {
            get { return path; }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
