using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ObdeTro;
using Xunit;

// The tests change the working directory, PATH and the registry store: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenveVio.Tests
{
    /// <summary>
    /// A working directory of its own with .\Prereqs\, stubs/ on PATH; the keys and temp files it hands out are removed
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        public const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private readonly string _olddir = Directory.GetCurrentDirectory();
        private readonly List<Guid> _codes = new List<Guid>();
        private readonly List<string> _keys = new List<string>();

        public string Dir { get; private set; }

        public Sandbox()
        {
            Dir = Path.Combine(Path.GetTempPath(), "zenvevio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "Prereqs"));
            Directory.SetCurrentDirectory(Dir);
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "msiexec.exe")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string stubs = Path.Combine(root, "stubs");
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(stubs + ":"))
                Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
        }

        /// <summary>A new product code whose Uninstall key and temp package "{code}.msi" go away with the sandbox</summary>
        public Guid NewCode()
        {
            return Track(Guid.NewGuid());
        }

        /// <summary>The product code, whose Uninstall key and temp package "{code}.msi" go away with the sandbox</summary>
        public Guid Track(Guid code)
        {
            _codes.Add(code);
            return code;
        }

        /// <summary>Creates a key of HKLM that goes away with the sandbox</summary>
        public RegistryKey Key(string name)
        {
            _keys.Add(name);
            return Registry.LocalMachine.CreateSubKey(name);
        }

        /// <summary>A package of the msiexec stand-in</summary>
        public static string PackageOf(Guid code)
        {
            return "ProductCode={" + code.ToString().ToUpper() + "}\n";
        }

        /// <summary>Writes a package of the msiexec stand-in (relative to the working directory) and returns its file name</summary>
        public static string Package(string path, Guid code)
        {
            File.WriteAllText(path, PackageOf(code));
            return Path.GetFileName(path);
        }

        /// <summary>What the msiexec stand-in registered for the code, "NAME=VALUE;..." sorted, or null</summary>
        public static string Installed(Guid code)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Uninstall + "{" + code + "}"))
                return key == null ? null : string.Join(";", key.GetValueNames().OrderBy(n => n).Select(n => n + "=" + key.GetValue(n)));
        }

        /// <summary>The sample bootstrap.xml that the build puts beside ZenveVio.exe, with no prerequisites</summary>
        public static BootInst Sample()
        {
            BootInst inst = new BootInst();
            inst.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bootstrap.xml"));
            inst.PreReqReg.Clear();
            return inst;
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_olddir);
            foreach (Guid code in _codes)
            {
                _keys.Add(Uninstall + "{" + code + "}");
                File.Delete(Path.Combine(Path.GetTempPath(), code + ".msi"));
            }
            foreach (string key in _keys)
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Serves packages over HTTP on 127.0.0.1, 404 for any other path
    /// </summary>
    public sealed class PackageServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();

        public string Url { get; private set; }

        public PackageServer()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                string file;
                if (Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out file))
                {
                    byte[] data = Encoding.ASCII.GetBytes(file);
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// Runs Form1 to its close as Program.Main does, on the tests' UI thread, clicking the button named
    /// answer (else the first) of each message box it shows
    /// </summary>
    public sealed class FormRun
    {
        public readonly List<string> Boxes = new List<string>();//"caption:buttons" of each message box
        public readonly Dictionary<string, List<string>> Messages = new Dictionary<string, List<string>>();//item: its message after each download event
        public readonly Dictionary<string, string> Status = new Dictionary<string, string>();//item: "status/message" at the close

        public static FormRun Run(BootInst bootstrap, string answer)
        {
            bootstrap.WriteXml("bootstrap.xml");
            FormRun run = new FormRun();
            OnUiThread(() =>
            {
                Form1 form = new Form1();
                ListView list = (ListView)form.Controls["listView1"];
                form.Load += (s, e) =>
                {
                    foreach (ListViewItem item in list.Items)
                    {
                        List<string> seen = run.Messages[item.Name] = new List<string>();
                        EventHandler note = (o, a) => seen.Add(item.SubItems[2].Text);
                        ((RegObject)item.Tag).DownloadProgress += note;
                        ((RegObject)item.Tag).DownloadComplete += note;
                    }
                };
                form.FormClosing += (s, e) =>
                {
                    foreach (ListViewItem item in list.Items)
                        run.Status[item.Name] = item.SubItems[1].Text + "/" + item.SubItems[2].Text;
                };
                DateTime end = DateTime.Now.AddSeconds(60);
                System.Windows.Forms.Timer boxes = new System.Windows.Forms.Timer { Interval = 100 };
                boxes.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
                    {
                        List<Button> buttons = box.Controls.OfType<Button>().ToList();
                        run.Boxes.Add(box.Text + ":" + string.Join(",", buttons.Select(b => b.Text)));
                        (buttons.FirstOrDefault(b => b.Text == answer) ?? buttons[0]).PerformClick();
                    }
                    if (DateTime.Now > end)
                        form.Close();
                };
                boxes.Start();
                Application.Run(form);
                boxes.Dispose();
            });
            return run;
        }

        private static readonly BlockingCollection<Action> _uiwork = new BlockingCollection<Action>();

        /// <summary>
        /// Starts the one STA thread of the tests, with no synchronization context at first, as the program's main
        /// thread: Mono's Windows Forms hands WebClient's events to the first thread that ran a form
        /// </summary>
        static FormRun()
        {
            Thread thread = new Thread(() => { foreach (Action work in _uiwork.GetConsumingEnumerable()) work(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Runs the action on that thread</summary>
        public static void OnUiThread(Action action)
        {
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                _uiwork.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.WaitOne();
            }
            if (error != null)
                throw new Exception("On the UI thread", error);
        }
    }
}
