// Stand-in for System.IO.IsolatedStorage.IsolatedStorageFile: the app's isolated store, which the phone keeps
// for the app as the folder store/ of the phone folder (PhoneStandIn.Device.Folder). Directory.Build.props
// leaves out .NET's own IsolatedStorageFile, so this one is the only one the projects see.
namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageFile : IDisposable
    {
        private readonly string _root;

        private IsolatedStorageFile(string root)
        {
            _root = root;
        }

        /// <summary>The store of the app on this phone; a phone where the app never ran has none yet, and so no files.</summary>
        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile(PhoneStandIn.Device.PathOf("store"));
        }

        public bool FileExists(string path) { return File.Exists(Path.Combine(_root, path)); }

        public Stream OpenFile(string path, FileMode mode, FileAccess access)
        {
            Directory.CreateDirectory(_root);
            return new FileStream(Path.Combine(_root, path), mode, access);
        }

        public Stream CreateFile(string path) { return OpenFile(path, FileMode.Create, FileAccess.ReadWrite); }

        public void Dispose() { }
    }
}
