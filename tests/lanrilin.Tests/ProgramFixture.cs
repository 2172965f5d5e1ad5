using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CefSharp;
using lanrilin.Browser;
using lanrilin.Controls;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("lanrilin.Tests.LastCollectionOrderer", "lanrilin.Tests")]

namespace lanrilin.Tests
{
    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

    /// <summary>Runs after "program" (see <see cref="LastCollectionOrderer"/>), on the same program: it ends it.</summary>
    [CollectionDefinition("program end")]
    public class ProgramEndCollection : ICollectionFixture<ProgramFixture> { }

    public class LastCollectionOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName == "program end");
    }

    /// <summary>
    /// Starts lanrilin.exe's own entry point once, on its own UI thread, and plays the page: it takes the objects that the
    /// main browser binds by name and calls them, and reads the scripts that the program sends to the page.
    /// </summary>
    public class ProgramFixture
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string BackendData = Environment.GetEnvironmentVariable("LANRILIN_BACKEND_DATA") ?? "/tmp/lanrilin/backend";
        static readonly ScriptLog scripts = ScriptLog.Install();
        /// <summary>The thread that runs the entry point; it ends when the program does.</summary>
        public static Thread EntryThread;

        public ProgramFixture()
        {
            if (EntryThread == null)
            {
                File.Delete(SQLiteHelper.FullPath);
                EntryThread = new Thread(() => typeof(App).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true };
                EntryThread.SetApartmentState(ApartmentState.STA);
                EntryThread.Start();
            }
            Wait(() => App.browserShowObj != null && App.browserShowObj.browser.IsBrowserInitialized, 120);
        }

        public ScriptLog Scripts => scripts;

        public Notify External => (Notify)App.browserShowObj.browser.JavascriptObjectRepository.GetBoundObject("external");

        public SQLitePlugin Sqlite => (SQLitePlugin)App.browserShowObj.browser.JavascriptObjectRepository.GetBoundObject("sqlitePlugin");

        public static void Wait(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("condition not met in " + seconds + "s");
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>The page's side of a callback: records each call.</summary>
    public class Callback : IJavascriptCallback
    {
        readonly BlockingCollection<object[]> calls = new BlockingCollection<object[]>();

        public Task<JavascriptResponse> ExecuteAsync(params object[] parms)
        {
            calls.Add(parms);
            return Task.FromResult(new JavascriptResponse());
        }

        public object[] Next(int seconds = 20)
        {
            Assert.True(calls.TryTake(out var call, seconds * 1000), "the callback was not called");
            return call;
        }

        public bool Called(int milliseconds) => calls.TryTake(out _, milliseconds);

        public bool CanExecute => !IsDisposed;

        public bool IsDisposed { get; private set; }

        public void Dispose() => IsDisposed = true;
    }

    /// <summary>Standard output, where the browser stand-in writes each script it is asked to run.</summary>
    public class ScriptLog : TextWriter
    {
        readonly TextWriter inner;
        readonly List<string> lines = new List<string>();

        ScriptLog(TextWriter inner) { this.inner = inner; }

        public static ScriptLog Install()
        {
            var log = new ScriptLog(Console.Out);
            Console.SetOut(log);
            return log;
        }

        public override Encoding Encoding => inner.Encoding;

        public override void Write(char value) => inner.Write(value);

        public override void WriteLine(string value)
        {
            lock (lines) lines.Add(value);
            inner.WriteLine(value);
        }

        public int Count { get { lock (lines) return lines.Count; } }

        /// <summary>The first script line after line <paramref name="from"/> that contains every part.</summary>
        public string WaitFor(int from, params string[] parts)
        {
            string found = null;
            ProgramFixture.Wait(() =>
            {
                lock (lines) found = lines.Skip(from).FirstOrDefault(l => l != null && parts.All(l.Contains));
                return found != null;
            });
            return found;
        }

        public int CountOf(int from, string part)
        {
            lock (lines) return lines.Skip(from).Count(l => l != null && l.Contains(part));
        }
    }
}
