using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solveria.Tests
{
    /// <summary>
    /// The add-in started once per test run, as Revit starts it: from the manifest, on a copy of the sample model,
    /// with the core stand-in serving on 127.0.0.1 and the host's main loop running.
    /// </summary>
    public sealed class AddinFixture : IDisposable
    {
        public static readonly string Root = FindRoot();
        public static readonly string Bundle = Path.Combine(Root, "bin", "solveria-tools.bundle", "Contents", "2024");
        public readonly string Home = Path.Combine(Path.GetTempPath(), "solveria-tests-" + Guid.NewGuid().ToString("N"));
        public readonly RevitHost Host;
        public readonly Document Doc;
        public readonly HttpClient Http;
        readonly CancellationTokenSource loop = new CancellationTokenSource();
        readonly Task loopTask;

        static AddinFixture()
        {
            // The add-in is loaded from its bundle folder only, like Revit loads it.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(Bundle, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
        }

        public AddinFixture()
        {
            Directory.CreateDirectory(Path.Combine(Home, "SolveRia Tools", "lang"));
            File.WriteAllText(Path.Combine(Home, "SolveRia Tools", "config.txt"), "lang=cs\n");
            // These are set before the manifest is loaded. Later, the port is read from the file
            // that SOLVERIA_PORT_FILE names.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
            Environment.SetEnvironmentVariable("SOLVERIA_CONFIG", Path.Combine(Home, "SolveRia Tools", "config.txt"));
            Environment.SetEnvironmentVariable("SOLVERIA_PORT_FILE", Path.Combine(Home, "port"));
            string model = Path.Combine(Home, "sample.rvt");
            File.Copy(Path.Combine(Root, "example", "sample.rvt"), model);

            Host = new RevitHost();
            Host.LoadManifest(Path.Combine(Root, "SolveriaTools.addin"));
            Doc = Host.OpenDocument(model);
            // The port file is read at once, with no wait. If the file is missing, the fixture
            // fails with FileNotFoundException.
            Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + File.ReadAllText(Path.Combine(Home, "port")).Trim() + "/") };
            loopTask = Task.Run(() => Host.RunLoop(loop.Token));
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // If no ancestor folder holds the manifest, dir becomes null at the file-system root,
            // and Path.Combine then throws ArgumentNullException.
            while (!File.Exists(Path.Combine(dir, "SolveriaTools.addin")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        /// <summary>
        /// A fresh copy of the sample model (its JSON changed by edit, if given), opened and made active, for a test that
        /// changes the model; the test closes it with Host.CloseDocument(doc).
        /// </summary>
        public Document OpenSample(Action<JObject> edit = null)
        {
            // Each call gets its own GUID-named copy, so tests never share or overwrite a model.
            string model = Path.Combine(Home, Guid.NewGuid().ToString("N") + ".rvt");
            File.Copy(Path.Combine(Root, "example", "sample.rvt"), model);
            if (edit != null)
            {
                JObject json = JObject.Parse(File.ReadAllText(model));
                edit(json);
                File.WriteAllText(model, json.ToString());
            }
            return Host.OpenDocument(model);
        }

        public string Get(string path)
        {
            // .Result blocks until the request ends, and an HTTP failure surfaces wrapped in
            // AggregateException.
            return Http.GetStringAsync(path).Result;
        }

        public void Dispose()
        {
            // The main loop is stopped and awaited first, so it is no longer running while the
            // document and host are torn down.
            loop.Cancel();
            loopTask.Wait();
            Host.CloseDocument();
            Host.Shutdown();
            Host.Dispose();
        }
    }

    [CollectionDefinition("addin")]
    public class AddinCollection : ICollectionFixture<AddinFixture>
    {
    }
}
