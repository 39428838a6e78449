// The device host of the Android stand-in: a console program that plays the phone. It starts the
// app (its [Application] class, then the MainLauncher activity), prints the screen after each
// command and reads commands from standard input, one a line.
using System.Reflection;
using Android.Host;

namespace DeviceHost
{
    public static class Program
    {
        private const string Usage = "usage: Device [APP.dll] [--api URL] [--data DIR]\n"
            + "  APP.dll     the app assembly (default: MINDAMobile.Android.dll beside the host)\n"
            + "  --api URL   base URL of the MINDA API and sign-in server (sets MINDA_API_URL, MINDA_STS_URL and MINDA_WEB_URL)\n"
            + "  --data DIR  the app's data folder (ANDROID_APP_DATA; default: a new temp folder)";

        public static int Main(string[] args)
        {
            string appPath = Path.Combine(AppContext.BaseDirectory, "MINDAMobile.Android.dll");
            string api = null;
            string data = null;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--api" when i + 1 < args.Length:
                        api = args[++i];
                        break;
                    case "--data" when i + 1 < args.Length:
                        data = args[++i];
                        break;
                    case "-h":
                    case "--help":
                        Console.WriteLine(Usage);
                        return 0;
                    default:
                        if (args[i].StartsWith("--"))
                        {
                            Console.Error.WriteLine(Usage);
                            return 2;
                        }
                        appPath = args[i];
                        break;
                }
            }

            SetUpEnvironment(api, data);
            Assembly app;
            try
            {
                app = Assembly.LoadFrom(Path.GetFullPath(appPath));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"cannot load the app {appPath}: {e.Message}");
                return 2;
            }

            Console.WriteLine($"device: {app.GetName().Name}, data {System.Environment.GetEnvironmentVariable("ANDROID_APP_DATA")}, API {System.Environment.GetEnvironmentVariable("MINDA_API_URL") ?? "(MINDA_API_URL not set: use --api URL)"}");
            Settling.Start();
            try
            {
                ActivityStack.Launch(app);
            }
            catch (Exception e)
            {
                Commands.Crash(e);
                return Exit(1);
            }
            if (ActivityStack.LauncherActivity == null)
            {
                Console.WriteLine("error: the app has no [Activity(MainLauncher = true)] activity");
                return Exit(1);
            }
            Settling.Settle(Settling.Quiet, Settling.CommandBound, false);
            Screen.Print();

            var failed = false;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.StartsWith('#'))
                {
                    Console.WriteLine(line);
                    continue;
                }
                Console.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                if (line == "help")
                {
                    Console.WriteLine(Commands.Help);
                    continue;
                }
                Settling.PumpDue();
                if (!Commands.Run(line))
                {
                    failed = true;
                    continue;
                }
                Screen.Print();
                if (ActivityStack.Activities.Count == 0)
                {
                    Console.WriteLine("the app has closed");
                    break;
                }
            }
            // A single failed command or caught crash anywhere in the run makes the exit code 1,
            // even if later commands succeeded.
            return Exit(failed || Commands.Crashed ? 1 : 0);
        }

        /// <summary>What the app reads from its surroundings: the API base URLs, its data folder and its home (files) folder.</summary>
        private static void SetUpEnvironment(string api, string data)
        {
            if (api != null)
            {
                System.Environment.SetEnvironmentVariable("MINDA_API_URL", api);
                System.Environment.SetEnvironmentVariable("MINDA_STS_URL", api);
                System.Environment.SetEnvironmentVariable("MINDA_WEB_URL", api);
            }
            data ??= System.Environment.GetEnvironmentVariable("ANDROID_APP_DATA");
            // Without --data or ANDROID_APP_DATA, each run gets a new empty temp folder, so unlike
            // a phone nothing the app stored survives into the next run.
            data = Path.GetFullPath(data ?? Directory.CreateTempSubdirectory("android-device-").FullName);
            Directory.CreateDirectory(data);
            System.Environment.SetEnvironmentVariable("ANDROID_APP_DATA", data);
            // On a phone the app's personal folder (SpecialFolder.Personal, UserProfile) is its own files folder.
            System.Environment.SetEnvironmentVariable("HOME", data);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", data);
        }

        /// <summary>Ends the process even if the app left foreground threads running (a phone kills the app's process).</summary>
        private static int Exit(int code)
        {
            Console.Out.Flush();
            // Environment.Exit does not return, so the return below is never reached.
            System.Environment.Exit(code);
            return code;
        }
    }
}
