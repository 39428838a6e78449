using System.Diagnostics;

namespace MINDAMobile.Tests
{
    /// <summary>
    /// Runs the MINDA API replacement (stubs/MindaApi, with its seed) on a free 127.0.0.1 port and points the app's
    /// MINDA_API_URL and MINDA_STS_URL settings at it.
    /// </summary>
    public sealed class MindaApiServer : IDisposable
    {
        private readonly Process _process;

        public string Url { get; }

        public MindaApiServer()
        {
            var testOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = testOutput;
            // Walks up from the test output folder until it reaches the folder holding
            // MINDAMobile.sln, so the stub is found in the same configuration and target folder as
            // the tests.
            while (!File.Exists(Path.Combine(root.FullName, "MINDAMobile.sln")))
            {
                root = root.Parent;
            }

            // tests/MINDAMobile.Tests/bin/CONFIGURATION/net10.0 -> stubs/MindaApi/bin/CONFIGURATION/net10.0
            var api = Path.Combine(root.FullName, "stubs", "MindaApi", "bin", testOutput.Parent.Name, testOutput.Name, "MindaApi.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            start.ArgumentList.Add(api);
            _process = Process.Start(start);

            // With no port given the API takes a free one and prints where it listens.
            string line;
            // Blocks until the server reports its address. A null line means its output ended
            // before that, and the server is taken as not started.
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("listening on "))
            {
            }

            Url = line?.Substring(line.IndexOf("http", StringComparison.Ordinal)).Split(',')[0].Trim()
                ?? throw new InvalidOperationException("The MINDA API replacement did not start: " + _process.StandardError.ReadToEnd());
            // These are process-wide settings, so every test in this process sees the last server
            // started.
            Environment.SetEnvironmentVariable("MINDA_API_URL", Url);
            Environment.SetEnvironmentVariable("MINDA_STS_URL", Url);
        }

        public void Dispose()
        {
            // The server never exits on its own, so it is killed before waiting for it.
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
