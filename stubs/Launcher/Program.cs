// The start: stands in for Android's launcher and system. It starts the activity marked
// MainLauncher = true, runs the UI queue and the GL view's render callback frame by frame, and
// reads typed commands from stdin, one a line (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Millipede.Core;
using TinyIoC;
using TK421;

public static class Program
{
    const int ViewWidth = 375, ViewHeight = 667;
    static bool glStarted;

    public static int Main(string[] args)
    {
        Console.SetOut(new RepeatFolding(Console.Out));
        // Android's Personal folder (the app's files) lies in the app data folder, so the cache the
        // game keeps beside it (Personal/../Library/Caches) does too: Personal is $HOME/Documents.
        var data = Environment.GetEnvironmentVariable("FREETHEFRUIT_DATA") ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FreeTheFruit");
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(data, "Documents"));
        Environment.SetEnvironmentVariable("HOME", data);
        ActivityThread.Install();
        // The screen is fixed at 375 by 667 pixels, where a device's DisplayMetrics would give its
        // own display size; the GL view is started with the same numbers.
        Application.Context.Resources.DisplayMetrics.WidthPixels = ViewWidth;
        Application.Context.Resources.DisplayMetrics.HeightPixels = ViewHeight;
        var launcher = typeof(FreeTheFruit.Droid.MainActivity).Assembly.GetTypes().First(t =>
            t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
        Console.WriteLine("[Launcher] starting " + launcher.Name);
        ActivityThread.Start(launcher);
        Frames(1);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (line == "quit") break;
            try { Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), line); }
            catch (Exception e) { Console.WriteLine("[Launcher] " + e.GetType().Name + ": " + e.Message); }
        }
        return 0;
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Run(string[] a, string line)
    {
        switch (a[0])
        {
            case "frames": Frames(int.Parse(a[1])); break;
            case "wait":
                var end = DateTime.UtcNow.AddSeconds(F(a[1]));
                while (DateTime.UtcNow < end) { Frames(1); Thread.Sleep(16); }
                break;
            case "tap": Touch(TouchPhase.Began, F(a[1]), F(a[2])); Touch(TouchPhase.Ended, F(a[1]), F(a[2])); break;
            case "swipe":
                float x1 = F(a[1]), y1 = F(a[2]), x2 = F(a[3]), y2 = F(a[4]);
                Touch(TouchPhase.Began, x1, y1);
                for (int i = 1; i <= 5; i++) Touch(TouchPhase.Moved, x1 + (x2 - x1) * i / 5, y1 + (y2 - y1) * i / 5);
                Touch(TouchPhase.Ended, x2, y2);
                break;
            case "hold": Touch(TouchPhase.Began, F(a[1]), F(a[2])); Frames(int.Parse(a[3])); Touch(TouchPhase.Ended, F(a[1]), F(a[2])); break;
            case "tilt": Accelerometer.Inject(F(a[1]), F(a[2]), F(a[3])); Frames(1); break;
            case "back": ActivityThread.BackPressed(); Frames(1); break;
            case "click": Shown(a[1]).PerformClick(); Frames(1); break;
            case "type":
                var field = (TextView)Shown(a[1]);
                field.Text = line.Substring(line.IndexOf(a[1], 5) + a[1].Length).Trim();
                field.OnEditorAction(ImeAction.Done);
                Frames(1);
                break;
            case "scene": Console.WriteLine(glStarted ? TinyIoCContainer.Current.Resolve<TK421Commander>().DescribeScene() : "(no scene yet)"); break;
            case "views": Console.WriteLine(ActivityThread.DescribeShownViews()); break;
            case "facebook": Xamarin.Facebook.Login.LoginManager.SetNextLogin(a.Length > 1 ? line.Substring(9).Trim() : null); break;
            case "pause": ActivityThread.PauseCurrent(); break;
            case "resume": ActivityThread.ResumeCurrent(); Frames(1); break;
            default: Console.WriteLine("[Launcher] unknown command: " + a[0]); break;
        }
    }

    static View Shown(string idName) =>
        ActivityThread.FindShownView(idName) ?? throw new InvalidOperationException("no shown view #" + idName);

    static void Touch(TouchPhase phase, float x, float y)
    {
        // Touches that arrive before the GL view has started are dropped, though a frame still
        // runs.
        if (ActivityThread.Current?.ContentView is TK421GLSurfaceView view && glStarted) view.Touch(phase, x, y);
        Frames(1);
    }

    /// <summary>Runs n frames: the UI thread's queue, then the GL view's render callback.</summary>
    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            ActivityThread.RunPending();
            if (ActivityThread.Current?.ContentView is TK421GLSurfaceView view)
            {
                // Drawing happens only here, on the thread that reads stdin, one frame per call,
                // so nothing renders between commands; the GL view is started at the first frame
                // in which it is the content view.
                if (!glStarted)
                {
                    glStarted = true;
                    view.Start(ViewWidth, ViewHeight);
                }
                view.RenderFrame();
            }
        }
    }
}

/// <summary>Prints a line that repeats the one before it (per-frame logs) once, then a count.</summary>
class RepeatFolding : System.IO.TextWriter
{
    readonly System.IO.TextWriter output;
    readonly System.Text.StringBuilder line = new System.Text.StringBuilder();
    string last;
    int repeats;

    public RepeatFolding(System.IO.TextWriter output) { this.output = output; }

    public override System.Text.Encoding Encoding => output.Encoding;

    public override void Write(char value)
    {
        if (value != '\n') { line.Append(value); return; }
        var text = line.ToString();
        line.Clear();
        if (text == last && text.Length > 0) { repeats++; return; }
        if (repeats > 0) output.WriteLine("  (repeated " + repeats + " more times)");
        repeats = 0;
        last = text;
        output.WriteLine(text);
        output.Flush();
    }
}
