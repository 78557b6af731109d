using System;
using System.IO;
using PhoneHost;

namespace SpamFilter.Tests
{
    /// <summary>
    /// A new phone folder holding the given files, where the app never ran (it keeps the app's store),
    /// and the host that starts the app on it as the start command does, each start a new process.
    /// </summary>
    public sealed class TestPhone : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
        public AppProcess Host;

        /// <summary>files: name, content pairs.</summary>
        public TestPhone(params string[] files)
        {
            PhoneStandIn.Device.Folder = Folder;  // the tests' own reads of the app's store look at this phone's
            for (int i = 0; i + 1 < files.Length; i += 2) File.WriteAllText(Path.Combine(Folder, files[i]), files[i + 1]);
        }

        /// <summary>Starts the app (again) and returns the first screen.</summary>
        public string Start(string uri = null)
        {
            Host = new AppProcess();
            return Host.Start(Folder, uri);
        }

        /// <summary>Runs the commands; returns the output of the last one with its screen.</summary>
        public string Run(params string[] commands)
        {
            string screen = null;
            foreach (var c in commands) screen = Host.Run(c);
            return screen;
        }

        public string Read(string name)
        {
            var path = Path.Combine(Folder, name);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void Dispose()
        {
            if (Host != null && Host.IsRunning) Host.Run("quit");
            Directory.Delete(Folder, true);
        }
    }
}
