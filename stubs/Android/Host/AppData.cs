// Stand-in of the Android host: the app's private data folder (account store, logcat file).
// ANDROID_APP_DATA names the folder; without it, a folder under the temp folder is used.
namespace Android.Host
{
    public static class AppData
    {
        private static readonly object _logLock = new object();

        public static string Folder
        {
            get
            {
                var folder = System.Environment.GetEnvironmentVariable("ANDROID_APP_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.GetTempPath(), "android-app-data", Android.App.Application.Context?.PackageName ?? "app");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>Appends a line to logcat.txt in the data folder (the stand-in's logcat).</summary>
        internal static void Log(string level, string tag, string message)
        {
            lock (_logLock)
            {
                File.AppendAllText(Path.Combine(Folder, "logcat.txt"), $"{DateTime.Now:HH:mm:ss.fff} {level}/{tag}: {message}{System.Environment.NewLine}");
            }
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Verbose(string tag, string message) => Write("V", tag, message);

        public static int Debug(string tag, string message) => Write("D", tag, message);

        public static int Info(string tag, string message) => Write("I", tag, message);

        public static int Warn(string tag, string message) => Write("W", tag, message);

        public static int Error(string tag, string message) => Write("E", tag, message);

        private static int Write(string level, string tag, string message)
        {
            Android.Host.AppData.Log(level, tag, message);
            return message?.Length ?? 0;
        }
    }
}
