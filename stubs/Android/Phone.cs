// Stands in for the phone itself: boots the app, takes one command a line (touch, keys, devices) and shows the screen as text.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Android.Phone
{
    public static class Phone
    {
        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(20);
        static readonly string[] UiVerbs = { "tap", "type", "pick", "date", "menu", "back", "answer", "draw" };
        static string bootScreen;
        static Exception bootCrash;

        /// <summary>What crashed the app (on the main thread or while it was loading), or null.</summary>
        public static Exception Crash => MainThread.Crash ?? bootCrash;

        /// <summary>Starts the main thread, runs loadApplication on it and returns the first screen.</summary>
        public static string Boot(Action loadApplication)
        {
            Hardware.Reset();
            // The app's private files folder on the phone's storage is what it sees as its Documents folder.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Android.OS.Environment.AppFilesDir());
            MainThread.Start();
            bootCrash = null;
            MainThread.Invoke(() => Screen.Reset());
            try { MainThread.Invoke(loadApplication); }
            catch (Exception e) { bootCrash = e; return bootScreen = CrashText(e); }
            return bootScreen = Show(null);
        }

        /// <summary>Runs one command line, waits until the app is idle and returns the screen (or the crash).</summary>
        public static string Send(string commandLine)
        {
            if (Crash != null) return CrashText(Crash);
            string line = (commandLine ?? "").Trim();
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string args = space < 0 ? "" : line.Substring(space + 1).Trim();
            string error;
            try { error = Run(verb, args); }
            catch (Exception e) { error = verb + ": " + e.Message; }
            return Show(error);
        }

        /// <summary>Prints the screen after boot and after each command line, until `quit`, end of input or a crash.</summary>
        public static void RunConsole(TextReader input, TextWriter output)
        {
            string shown = bootScreen ?? Show(null), line;
            output.WriteLine(shown);
            output.Flush();
            while (Crash == null && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line == "quit") break;
                output.WriteLine("> " + line);
                output.WriteLine(shown = Send(line));
                output.Flush();
            }
            if (Crash != null && !shown.StartsWith("CRASH:")) output.WriteLine(CrashText(Crash));
            output.Flush();
        }

        static string Run(string verb, string args)
        {
            switch (verb)
            {
                case "":
                    return null;
                case "back" when Hardware.Cancel():
                    return null;
                case "say":
                    return Hardware.Hear(args) ? null : "say: the microphone is off (tap a [Mic] label first)";
                case "gallery":
                    if (!Hardware.GalleryOpen) return "gallery: the gallery is not open";
                    string[] files = args.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Path.GetFullPath).ToArray();
                    if (files.Length == 0) return "gallery: give one or more image files";
                    if (files.FirstOrDefault(f => !File.Exists(f)) is string missing) return "gallery: no such file " + missing;
                    Hardware.AnswerGallery(files);
                    return null;
                case "camera":
                    if (!Hardware.CameraOpen) return "camera: the camera is not open";
                    if (args.Length == 0) return "camera: give an image file";
                    string file = Path.GetFullPath(args);
                    if (!File.Exists(file)) return "camera: no such file " + file;
                    Hardware.AnswerCamera(file);
                    return null;
                default:
                    if (!UiVerbs.Contains(verb)) return "unknown command '" + verb + "' (tap, type, pick, date, menu, back, answer, say, gallery, camera, draw, quit)";
                    return MainThread.Invoke(() => Screen.Execute(verb, args));
            }
        }

        // Waits until the app is idle, then renders what it shows, with the phone's own lines on top.
        static string Show(string error)
        {
            bool idle = MainThread.WaitIdle(IdleTimeout);
            if (MainThread.Crash != null) return CrashText(MainThread.Crash);
            var text = new System.Text.StringBuilder();
            if (error != null) text.AppendLine("ERROR: " + error);
            if (!idle) text.AppendLine("(the app is still busy after " + IdleTimeout.TotalSeconds + " s)");
            if (Hardware.GalleryOpen) text.AppendLine("[phone] Gallery open: `gallery PATH...` picks images, `back` closes it");
            if (Hardware.CameraOpen) text.AppendLine("[phone] Camera open: `camera PATH` shows it a picture, `back` closes it");
            if (Hardware.Listening) text.AppendLine("[phone] Microphone listening: `say TEXT`");
            var render = Task.Run(() => MainThread.Invoke(() => Screen.Render()));
            if (!render.Wait(IdleTimeout)) text.AppendLine("(the screen did not redraw: the main thread is blocked)");
            else text.Append(render.Result);
            if (MainThread.Crash != null) return CrashText(MainThread.Crash);
            return text.ToString().TrimEnd('\n', '\r');
        }

        // "CRASH: type: message" and the app's own frames of the stack.
        static string CrashText(Exception e)
        {
            while ((e is System.Reflection.TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            var lines = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("at CalsaVio."));
            return string.Join(Environment.NewLine, new[] { "CRASH: " + e.GetType().FullName + ": " + e.Message }.Concat(lines.Select(l => "   " + l)));
        }
    }
}
