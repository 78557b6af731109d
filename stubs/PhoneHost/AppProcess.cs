// Stand-in for the phone starting the app as a new process: each run loads the app and the phone
// stand-ins afresh (their own load context), so no static state is carried from an earlier run.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace PhoneHost
{
    public sealed class AppProcess
    {
        private static readonly string[] Fresh = { "PhoneHost", "SpamFilter", "WindowsPhone", "PhoneService", "Nokia.SpamFilter.DataAccess" };

        private sealed class Context : AssemblyLoadContext
        {
            public Context() : base("app", true) { }

            protected override Assembly Load(AssemblyName name)
            {
                return Array.IndexOf(Fresh, name.Name) < 0 ? null
                    : LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
            }
        }

        private readonly Context _context = new Context();  // held: a collectible context no one holds is unloaded
        private readonly object _host;

        public AppProcess(TextReader input = null, TextWriter output = null)
        {
            var type = _context.LoadFromAssemblyName(new AssemblyName("PhoneHost")).GetType("PhoneHost.Host");
            _host = Activator.CreateInstance(type, input, output);
        }

        public string Start(string phoneDir, string uri) { return (string)Call("Start", phoneDir, uri); }

        public string Run(string command) { return (string)Call("Run", command); }

        public bool IsRunning { get { return (bool)_host.GetType().GetProperty("IsRunning").GetValue(_host); } }

        private object Call(string method, params object[] args)
        {
            try
            {
                return _host.GetType().GetMethod(method).Invoke(_host, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
