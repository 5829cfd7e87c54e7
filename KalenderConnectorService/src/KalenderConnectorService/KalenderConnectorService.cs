/*
 * Runs as a Windows service that reads calendar appointments at start and then on a timer, and
 * pushes XML for each display label to a wireless display server. OnStart loads the configuration
 * from the registry, passes it to Termin and creates the server client, all before the first run.
 * Each run groups displays by calendar path and fetches the current and next appointment once per
 * calendar. It compares them with the pair stored in LetzteTermine to decide whether to send. The
 * first run of each day sends even without changes, and a failed send makes the calendar count as
 * new.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using KalenderConnectorLibrary;
using Microsoft.Extensions.Configuration;
using System.IO;
using System.Reflection;
using License.UI.Error;
using Serilog;
using License;
using Serilog.Events;

namespace KalenderConnectorService
{
    public class KalenderConnectorService : ServiceBase
    {

        public Konfiguration Konfiguration { get; set; }
        public Timer Timer { get; set; }
        public WirelessDisplayServer WDS { get; set; }
        public RegistryManager RegManager { get; set; } = new RegistryManager();

        /// <summary>
        /// Starts at DateTime.MinValue, so the first run never matches today's date and always
        /// counts as a day rollover.
        /// </summary>
        public DateTime LastExecutionDate { get; set; } = default(DateTime);

        /// <summary>
        /// Keyed by calendar path: Key is the current appointment and Value the next one, and
        /// either may be null. Also the lock object in Timer_Elapsed.
        /// </summary>
        public Dictionary<string, KeyValuePair<Termin, Termin>> LetzteTermine { get; set; } = new Dictionary<string, KeyValuePair<Termin, Termin>>();



        private static ErrorHandler ErrorHandler;
        /// <summary>
        /// Built once per process; the JSON file is optional, so without appsettings.json every
        /// lookup is empty and the defaults apply.
        /// </summary>
        public static IConfigurationRoot configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", true)
                .Build();

        /// <summary>
        /// Read from configuration again on each access; a missing or blank log:level gives
        /// Information.
        /// </summary>
        private static LogEventLevel _logLevel
        {
            get
            {
                var logLevel = configuration.GetSection("log")["level"];

                if (string.IsNullOrWhiteSpace(logLevel))
                    return LogEventLevel.Information;

                return ParseEnum<LogEventLevel>(logLevel);
            }
        }

        private Serilog.Core.Logger Log { get; set; }

        IContainer components = null;

        public KalenderConnectorService()
        {
            InitializeComponent();

            string basePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string logPath = Path.Combine(basePath, "logs");

            // Console and file use the same level. With an infinite rolling interval and
            // rollOnFileSizeLimit off, the single file under logs is never rolled, and Serilog
            // stops writing once it reaches 1024*1024*1024 bytes (1 GiB).
            Log = new LoggerConfiguration()
                .WriteTo.Console(
                    outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                    restrictedToMinimumLevel: _logLevel)
                .WriteTo.File(
                    Path.Combine(logPath, "KalenderConnectorServiceLog.txt"),
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    restrictedToMinimumLevel: _logLevel,
                    rollingInterval: Serilog.RollingInterval.Infinite,
                    shared: false,
                    retainedFileCountLimit: 31,
                    rollOnFileSizeLimit: false,
                    fileSizeLimitBytes: 1024 * 1024 * 1024
                    )
                .MinimumLevel.Is(_logLevel)
                .CreateLogger();

            Log.Information($"Das Log Ausgabelevel ist: {_logLevel}");

            ErrorHandler = new ErrorHandler().Serilog(Log);
        }

        /// <summary>
        /// Enum.TryParse is case-sensitive here. For LogEventLevel, "Warning" gives Warning, while
        /// "warning" fails and returns the zero value, Verbose, which lets every event through.
        /// </summary>
        public static TEnum ParseEnum<TEnum>(string value) where TEnum : struct
        {
            if (Enum.TryParse<TEnum>(value, out var result))
            {
                return result;
            }

            else
                return (TEnum)Activator.CreateInstance(typeof(TEnum));
        }

        protected override void OnStart(string[] args)
        {
            Log.Information("Der Dienst wurde gestartet");
            Konfiguration = RegistryManager.GetKonfiguration();
            // Termin takes its settings from a static, so this must be set before the first
            // RunUpdate queries appointments.
            Termin.Konfiguration = Konfiguration;
            WDS = new WirelessDisplayServer(Konfiguration.Addresse, Konfiguration.Port);

            // RunUpdate has no await, so the first run finishes synchronously inside OnStart,
            // before the timer is created.
            RunUpdate();

            // CheckIntervall is in minutes: 5 gives 5 * 60 * 1000 = 300000 ms. An interval of 0
            // makes the Timer constructor throw.
            Timer = new Timer(Konfiguration.CheckIntervall * 60 * 1000);
            Timer.Elapsed += Timer_Elapsed;
            Timer.AutoReset = true;
            Timer.Enabled = true;
        }

        private bool IsFree()
        {
            if (Program._manager.Lizenz != null)
                return Program._manager.Lizenz.LicenseType.IsFree();
            return false;
        }

        private async void RunUpdate()
        {
            Log.Information($"Prüfe Lizenz...");
            Log.Information($"Starte Prüfung...");

            // Each calendar is queried once however many displays show it: labels A and B both set
            // to path X give X → [A, B].
            Dictionary<string, List<Display>> displayMap = new Dictionary<string, List<Display>>();

            Log.Debug($"Es gibt Lizenzen für {Program._manager.GetFeatureCount(Features.Display)} Displays und Konfigurationen für {Konfiguration.Displays.Count} Displays. Es werden also {Math.Min(Konfiguration.Displays.Count, Program._manager.GetFeatureCount(Features.Display))} Displays beachtet.");

            // Only the first 100 configured displays are considered, in configuration order.
            for (int i = 0; i < Math.Min(Konfiguration.Displays.Count, 100); i++)
            {
                var display = Konfiguration.Displays[i];
                Log.Debug("Prüfe Display " + display.LabelId + " Konfiguration");
                if (string.IsNullOrWhiteSpace(display.Template))
                {
                    display.Template = Konfiguration.DefaultTemplateFile;
                }

                // Displays with no calendar path get nothing in this run.
                if (string.IsNullOrWhiteSpace(display.Tobit))
                {
                    Log.Debug("Für das Display " + display.LabelId + " konnte kein Tobit Kalender festgestellt werden!");
                    continue;
                }

                if (displayMap.ContainsKey(display.Tobit))
                {
                    displayMap[display.Tobit].Add(display);
                    continue;
                }

                displayMap.Add(display.Tobit, new List<Display> { display });
            }

            if (displayMap.Count > 0)
            {
                Log.Information("Aktualisiere Displays: " + string.Join(", ", displayMap.Select(x => string.Join(", ", x.Value.Select(d => d.LabelId)))));
            }
            else
            {
                Log.Information("Es gibt keine Displays zum Aktualisieren!");
            }

            bool dayRolloverUpdate = false;

            // Only the date part is compared, so the first run after midnight sets
            // dayRolloverUpdate and unchanged calendars are sent anyway.
            if (LastExecutionDate != DateTime.Now.Date)
            {
                Log.Information($"Das Datum scheint sich geändert zu haben (Alt: {LastExecutionDate}, Neu: {DateTime.Now.Date}), es wird ein Update durchgeführt obwohl es keine Änderungen gab!");
                LastExecutionDate = DateTime.Now.Date;
                dayRolloverUpdate = true;
            }

            foreach (var kvp in displayMap)
            {
                Log.Information("Prüfe Termine für Tobit Pfad: " + kvp.Key);

                var aktuell = Termin.GetAktuellenTermin(kvp.Key);
                var nächster = Termin.GetNächstenTermin(kvp.Key);

                // A path not yet stored is added and sent. If either appointment went from null to
                // non-null or back, the pair is replaced and sent. If presence matches and every
                // present Id matches, the calendar is skipped unless this is a rollover run;
                // otherwise the new pair is stored and sent. For example, stored (A, B) and now
                // (C, B): the Ids differ, so (C, B) is stored and its displays update.
                if (LetzteTermine.ContainsKey(kvp.Key))
                {
                    var letztAktuell = LetzteTermine[kvp.Key].Key;
                    var letztNächster = LetzteTermine[kvp.Key].Value;

                    if (
                        ((nächster == null && letztNächster == null) || (nächster != null && letztNächster != null)) &&
                        ((aktuell == null && letztAktuell == null) || (aktuell != null && letztAktuell != null))
                        )
                    {
                        bool same = true;

                        if (nächster != null && letztNächster != null)
                        {
                            if (nächster.Id != letztNächster.Id) same = false;
                        }

                        if (aktuell != null && letztAktuell != null)
                        {
                            if (aktuell.Id != letztAktuell.Id) same = false;
                        }

                        if (same)
                        {
                            // On a rollover with unchanged Ids, the stored pair stays as it is and
                            // the displays are still sent to.
                            if (!dayRolloverUpdate)
                            {
                                Log.Debug("Die Termine haben sich nicht geändert. Dieser Kalender wird übersprungen");
                                continue;
                            }
                        }
                        else
                        {
                            Log.Debug($"Es wurden neue Termine gefunden oder die Termine haben sich geändert. Aktuell: {aktuell?.Thema} (Id: {aktuell?.Id}) ({aktuell?.Start}-{aktuell?.Ende}). Nächster: {nächster?.Thema} (Id: {nächster?.Id}) ({nächster?.Start}-{nächster?.Ende}).");
                            LetzteTermine[kvp.Key] = new KeyValuePair<Termin, Termin>(aktuell, nächster);
                        }
                    }
                    else
                    {
                        LetzteTermine[kvp.Key] = new KeyValuePair<Termin, Termin>(aktuell, nächster);
                    }
                }
                else
                {
                    LetzteTermine.Add(kvp.Key, new KeyValuePair<Termin, Termin>(aktuell, nächster));
                }

                foreach (var display in kvp.Value)
                {
                    Log.Information("Aktualisieren Display " + display.LabelId + "...");
                    // A failure on one display is logged, and the loop moves on to the remaining
                    // displays and calendars. The calendar's appointments are forgotten, so the
                    // next run sends to its displays again.
                    try
                    {
                        Log.Debug("Sende XML an " + display.LabelId + ": \r\n" + display.GetXml(Display.GetFelder(aktuell, nächster)));
                        WDS.Post(display.LabelId, display.GetXml(Display.GetFelder(aktuell, nächster)));
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Fehler beim updaten des Label " + display.LabelId + ". Fehler: {ex}", ex);
                        // If several displays of one calendar fail, the repeated Remove calls do
                        // nothing more.
                        LetzteTermine.Remove(kvp.Key);
                    }
                }
            }
            Log.Information("Prüfung beendet!");
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, and the first run from OnStart happens
        /// outside this lock.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // One run at a time: a run that outlasts the interval holds back the next one.
            lock (LetzteTermine)
                RunUpdate();
        }

        /// <summary>
        /// Runs the service in a console: OnStart does the first run and starts the timer, ReadLine
        /// blocks until Enter is pressed, then OnStop ends the timer.
        /// </summary>
        internal void TestStartupAndStop(string[] args)
        {
            this.OnStart(args);
            Console.ReadLine();
            this.OnStop();
        }

        /// <summary>
        /// The timer is disabled before it is disposed so that no further runs start; a run already
        /// underway is not waited for.
        /// </summary>
        protected override void OnStop()
        {
            Log.Information("Der Dienst wurde beendet");
            Timer.Enabled = false;
            Timer.AutoReset = false;
            Timer.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "Service1";
        }

        #endregion
    }
}
