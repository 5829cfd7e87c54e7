/*
 * Test helpers that build the environment the connector runs against. Archive files are XML
 * written into fresh temp folders, configurations are installed into the static Termin and Display
 * settings, and the Python ePaper server is started from the repository's stubs folder on a free
 * port. Warte polls a condition while pumping WinForms messages, which lets the Dialoge timer
 * answer modal forms during a blocking call. Senke collects Serilog output for assertions, and
 * Rufe and Feld reach non-public members by reflection.
 */
using KalenderConnectorLibrary;
using License;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KalenderConnector.Tests
{
    /// <summary>
    /// Testumgebung: Archive für den DvApi32 Stand-in, Einstellungen, der ePaper Stand-in.
    /// </summary>
    static class Umgebung
    {
        public static string ProgrammOrdner => Path.GetDirectoryName(typeof(Umgebung).Assembly.Location);

        public static string NeuerOrdner()
        {
            // The "N" format gives 32 hex digits without hyphens, so every call makes a new
            // folder; nothing here deletes it afterwards.
            string ordner = Path.Combine(Path.GetTempPath(), "kc-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ordner);
            return ordner;
        }

        /// <summary>
        /// Schreibt ein Archiv mit den Terminen und einer Mail, die Termin überspringen muss.
        /// </summary>
        public static void Archiv(string ordner, string name, params Termin[] termine)
        {
            // Start and Stop use the sortable "s" pattern with seconds and no offset, and each
            // attendee becomes its own child element. The mail item is appended after all
            // appointments.
            new XElement("Archive", termine.Select(t => new XElement("Item",
                    new XAttribute("Id", t.Id), new XAttribute("Type", "Appointment"),
                    new XAttribute("Start", t.Start.ToString("s")), new XAttribute("Stop", t.Ende.ToString("s")),
                    new XAttribute("Subject", t.Thema), new XAttribute("From", t.Von),
                    t.Für.Select(f => new XElement("Attendee", f))))
                .Append(new XElement("Item", new XAttribute("Id", "mail"), new XAttribute("Type", "Mail"))))
                .Save(Path.Combine(ordner, name));
        }

        public static Termin NeuerTermin(string id, int startMinuten, int endeMinuten, string thema = "Besprechung", string von = "Max Mustermann")
        {
            // Times are relative to now. For example, NeuerTermin("1", -10, 50) starts ten minutes
            // ago and ends in fifty, so it is running when the test checks it.
            DateTime jetzt = DateTime.Now;
            return new Termin(jetzt.AddMinutes(startMinuten), jetzt.AddMinutes(endeMinuten), thema, von, new List<string> { "Erika Musterfrau" }) { Id = id };
        }

        public static Konfiguration NeueKonfiguration(string tobitServer, int port, params Display[] displays)
        {
            // The password is passed through Encrypt rather than stored as plain text.
            return new Konfiguration
            {
                Port = port,
                Username = "max",
                Password = KalenderConnectorLibrary.Konfiguration.Encrypt("geheim"),
                TobitServer = tobitServer,
                Displays = displays.ToList(),
            };
        }

        /// <summary>
        /// Setzt die Einstellungen für Termin und Display, wie es der Dienst beim Start tut.
        /// </summary>
        public static void Verwende(Konfiguration konfiguration)
        {
            // Both are static, so the settings apply to every test until the next call. This is
            // why the assembly disables parallel test runs.
            Termin.Konfiguration = konfiguration;
            Display.Konfiguration = konfiguration;
        }

        public static int FreierPort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped so the caller can
            // bind it, but the port is not reserved in the meantime.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Repo
        {
            get
            {
                var ordner = new DirectoryInfo(ProgrammOrdner);
                // Walks up from the output folder to the first ancestor that contains
                // stubs/EPaperServer. If no ancestor has it, Parent becomes null and the loop
                // throws.
                while (!Directory.Exists(Path.Combine(ordner.FullName, "stubs", "EPaperServer")))
                    ordner = ordner.Parent;
                return ordner.FullName;
            }
        }

        /// <summary>
        /// Startet den ePaper Stand-in und wartet, bis er Verbindungen annimmt.
        /// </summary>
        public static Process EPaperServer(int port, string ordner)
        {
            // python3 must be on the PATH. The script path and folder are quoted so spaces
            // survive, and the port is passed as the first argument.
            Process server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Repo, "stubs", "EPaperServer", "epaper_server.py")}\" {port} \"{ordner}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading stdout asynchronously keeps the redirected pipe drained, so the server
            // cannot block on a full buffer; the lines are discarded.
            server.OutputDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            // Ready means a TCP connect succeeds. Each refused connect returns false, and Warte
            // fails the test after 20 seconds.
            Warte(() =>
            {
                try { using (new TcpClient("127.0.0.1", port)) return true; }
                catch (SocketException) { return false; }
            });
            return server;
        }

        public static void Warte(Func<bool> bedingung, int sekunden = 20)
        {
            DateTime ende = DateTime.Now.AddSeconds(sekunden);
            while (!bedingung())
            {
                // The deadline is checked only after the condition fails, so a condition that is
                // already true passes even with zero seconds.
                Assert.True(DateTime.Now < ende, "Zeitüberschreitung");
                // DoEvents runs pending messages on this thread, so WinForms timers such as the
                // one in Dialoge keep firing while the test waits.
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        public static Lizenz NeueLizenz(int displays, LicenseType typ = LicenseType.Vollversion)
        {
            // The feature table maps the Display feature, as an int, to the number of allowed
            // displays.
            return new Lizenz(typ, new Dictionary<int, int> { { (int)Features.Display, displays } });
        }

        public static object Rufe(object ziel, string methode, params object[] argumente)
        {
            // Finds public and non-public instance methods. An overloaded name raises
            // AmbiguousMatchException, and an exception from the method arrives wrapped in
            // TargetInvocationException.
            return ziel.GetType().GetMethod(methode, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(ziel, argumente);
        }

        public static T Feld<T>(object ziel, string name)
        {
            // Only fields declared on the runtime type itself are found; private fields of base
            // classes are not.
            return (T)ziel.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ziel);
        }
    }

    /// <summary>
    /// Beantwortet modale Dialoge (auch Meldungen), die während einer Aktion erscheinen, und merkt sich ihre Texte.
    /// </summary>
    class Dialoge : IDisposable
    {
        /// <summary>
        /// A WinForms timer ticks on the UI thread. A modal dialog runs its own message loop, so
        /// ticks still fire while ShowDialog blocks the test.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        public List<string> Texte { get; } = new List<string>();

        public Dialoge(Func<Form, DialogResult> antwort)
        {
            timer.Tick += (s, e) =>
            {
                // The list is copied because setting DialogResult closes the form and changes
                // OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    // Eine Meldung zeichnet ihren Text selbst; er steht in einem Feld ihres Formulars.
                    var felder = form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(form));
                    // Joins the text of every nested control and the private string fields. A form
                    // left open is recorded again on every tick.
                    Texte.Add(string.Join("\n", Alle(form).Select(c => c.Text).Concat(felder)));
                    DialogResult ergebnis = antwort(form);
                    // None leaves the form open, so the next tick sees it again.
                    if (ergebnis != DialogResult.None)
                        form.DialogResult = ergebnis;
                }
            };
            timer.Start();
        }

        public static IEnumerable<Control> Alle(Control control)
        {
            // Pre-order and depth-first: the control itself comes first, then each child's
            // subtree.
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(Alle));
        }

        public void Dispose()
        {
            // Only the timer stops. Forms still open stay open.
            timer.Dispose();
        }
    }

    /// <summary>
    /// Serilog Senke, die Meldungen für die Prüfung sammelt.
    /// </summary>
    class Senke : ILogEventSink
    {
        public List<string> Meldungen { get; } = new List<string>();

        public void Emit(LogEvent logEvent)
        {
            // An exception's message takes precedence over the rendered template, so logged
            // failures are stored as their exception text.
            Meldungen.Add(logEvent.Exception?.Message ?? logEvent.RenderMessage());
        }
    }
}
