/*
 * Window tests. Most build KalenderConnector in-process with a configuration saved to the registry
 * and a license from NeueLizenz, call its private handlers by name through Rufe and reach controls
 * through Feld. Dialogs are answered through Dialoge, which records the texts shown. Two tests
 * start real processes: the program under mono, driven by xdotool, and the service through the
 * window's service menu. Covered are loading and saving settings, the order of the save checks,
 * template selection, service status, the about and help entries, the license dialogs and how
 * license features limit the display grid.
 */
using KalenderConnectorLibrary;
using License.UI;
using License.UI.Error;
using Serilog;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static KalenderConnector.Tests.Umgebung;

namespace KalenderConnector.Tests
{
    public class FensterTests
    {
        /// <summary>
        /// The order matches the order of the save messages, which the validation test depends on.
        /// </summary>
        private static readonly string[] Eingaben = { "tbServer", "tbDefaultTemplate", "tbUsername", "tbPassword", "tbTobitServer" };

        /// <summary>
        /// Das Fenster, wie Program.Main es öffnet, mit einer Lizenz, die nur der Test gibt.
        /// </summary>
        private static KalenderConnector Fenster(License.Lizenz lizenz, Konfiguration konfiguration = null)
        {
            // The window loads its settings from the registry when it is built, so they are saved
            // first.
            RegistryManager.SaveKonfiguration(konfiguration ?? new Konfiguration());
            // Replaces Program's static manager and error handler, giving each window a fresh
            // license without running Main.
            Program._manager = new License.Library.Manager(KalenderConnectorDefinitions.SOFTWARE_NAME, new[] { "SOFTWARE" }) { Lizenz = lizenz };
            Program.ErrorHandler = new ErrorHandler();
            return new KalenderConnector();
        }

        [Fact]
        public void Ohne_Lizenz_fordert_der_Start_die_Registrierung_und_Abbrechen_beendet_mit_1()
        {
            // Only the settings are prepared; the real program runs without a test license.
            RegistryManager.SaveKonfiguration(new Konfiguration());
            Process fenster = Process.Start(new ProcessStartInfo("mono", "KalenderConnector.exe") { UseShellExecute = false, WorkingDirectory = ProgrammOrdner });
            try
            {
                string fensterId = null;
                // Polls until xdotool finds a window titled exactly "Registrierung" and keeps its
                // id.
                Warte(() => (fensterId = XDoTool("search --name ^Registrierung$").Trim()) != "");
                // Typing a name and pressing Return must not accept the registration: after a
                // second the program still runs and the window is still there.
                XDoTool($"type --window {fensterId} Max");
                XDoTool($"key --window {fensterId} Return");
                Thread.Sleep(1000);
                Assert.False(fenster.HasExited);
                Assert.NotEqual("", XDoTool("search --name ^Registrierung$").Trim());

                // Escape cancels the registration, and the program must then end within 20 seconds
                // with exit code 1.
                XDoTool($"key --window {fensterId} Escape");
                Assert.True(fenster.WaitForExit(20000));
                Assert.Equal(1, fenster.ExitCode);
            }
            finally
            {
                // A program that is still running is killed so its window cannot stay behind.
                if (!fenster.HasExited)
                    fenster.Kill();
            }
        }

        private static string XDoTool(string argumente)
        {
            // Both streams are redirected, but only standard output is returned; for search it
            // lists the matching window ids.
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", argumente) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Output is read to the end before WaitForExit so a full pipe cannot block the
                // tool.
                string ausgabe = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return ausgabe;
            }
        }

        [Fact]
        public void Das_Fenster_zeigt_die_gespeicherten_Einstellungen()
        {
            Konfiguration konfiguration = NeueKonfiguration("/tobit", 9000,
                new Display { LabelId = "A1", RaumName = "Raum 1", Tobit = "raum1.xml", Template = "t.xsl" },
                new Display { LabelId = "B1", RaumName = "Raum 2", Tobit = "raum2.xml" });
            konfiguration.Addresse = "127.0.0.2";
            konfiguration.CheckIntervall = 30;
            konfiguration.DefaultTemplateFile = "standard.xsl";
            konfiguration.LanguageTodayNoDate = "Heute frei";
            konfiguration.LanguageCurrentlyNoDate = "Gerade frei";

            var fenster = Fenster(NeueLizenz(5), konfiguration);

            // In Eingaben order: server address, default template, user, decrypted password and
            // calendar folder; user and password come from NeueKonfiguration.
            Assert.Equal(new[] { "127.0.0.2", "standard.xsl", "max", "geheim", "/tobit" }, Eingaben.Select(n => Feld<TextBox>(fenster, n).Text));
            Assert.Equal(9000, Feld<NumericUpDown>(fenster, "nudPort").Value);
            Assert.Equal(30, Feld<NumericUpDown>(fenster, "nudInterval").Value);
            Assert.Equal("Gerade frei", Feld<TextBox>(fenster, "tbCurrentlyNoDate").Text);
            Assert.Equal("Heute frei", Feld<TextBox>(fenster, "tbTodayNoDate").Text);
            var grid = Feld<DataGridView>(fenster, "dgvZuordnung");
            // Cells hold label, room, calendar file and template in column order.
            Assert.Equal(new object[] { "A1", "Raum 1", "raum1.xml", "t.xsl" }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            Assert.Equal("B1", grid.Rows[1].Cells[0].Value);
            // With a default Konfiguration the password box is empty.
            Assert.Equal("", Fenster(NeueLizenz(5), new Konfiguration()).Controls.Find("tbPassword", true).Single().Text);
        }

        private static KalenderConnector AusgefülltesFenster(int lizenzierteDisplays, params object[][] zeilen)
        {
            var fenster = Fenster(NeueLizenz(lizenzierteDisplays));
            // Fills the five boxes in Eingaben order with values that pass the checks, so the
            // license and the rows decide the outcome.
            foreach (var (name, wert) in Eingaben.Zip(new[] { "127.0.0.1", "raum.xsl", "max", "geheim", "/tobit" }, (n, w) => (n, w)))
                Feld<TextBox>(fenster, name).Text = wert;
            var grid = Feld<DataGridView>(fenster, "dgvZuordnung");
            // Without the placeholder row, Rows holds only the rows passed in.
            grid.AllowUserToAddRows = false;
            foreach (object[] zeile in zeilen)
                grid.Rows.Add(zeile);
            return fenster;
        }

        private static string Speichere(KalenderConnector fenster, DialogResult antwort = DialogResult.No)
        {
            // Every dialog opened while saving gets the given answer and has its text recorded;
            // exactly one is expected.
            using (var dialoge = new Dialoge(f => antwort))
            {
                // The handler is called directly with a null sender.
                Rufe(fenster, "btnSave_Click", null, EventArgs.Empty);
                return dialoge.Texte.Single();
            }
        }

        [Fact]
        public void Speichern_legt_die_Einstellungen_in_die_Registry()
        {
            // Two rows under a two-display license: A1 has no template and B1 no calendar.
            var fenster = AusgefülltesFenster(2, new object[] { "A1", "Raum 1", "raum1.xml", null }, new object[] { "B1", "Raum 2", null, "b.xsl" });
            Feld<NumericUpDown>(fenster, "nudInterval").Value = 10;

            // One dialog carries both the success text and the restart question; the default
            // answer No leaves the service alone.
            Assert.Contains("Die Einstellungen wurden erfolgreich gespeichert!", Speichere(fenster));

            Konfiguration gespeichert = RegistryManager.GetKonfiguration();
            Assert.Equal(10, gespeichert.CheckIntervall);
            Assert.Equal("raum.xsl", gespeichert.DefaultTemplateFile);
            Assert.Equal("geheim", Konfiguration.Decrypt(gespeichert.Password));
            // A missing calendar or template is stored as "", which shows as nothing between the
            // colons.
            Assert.Equal(new[] { "A1:raum1.xml:", "B1::b.xsl" }, gespeichert.Displays.Select(d => $"{d.LabelId}:{d.Tobit}:{d.Template}"));

            // Ohne installierten Dienst wird auf "Ja" nichts neu gestartet.
            OhneDienst(() => Assert.Contains("Möchten Sie den Dienst jetzt neu starten?", Speichere(fenster, DialogResult.Yes)));
        }

        private static void OhneDienst(Action aktion)
        {
            // Renaming the service executable makes the window report the service as not
            // installed; finally always restores the name.
            string dienst = Path.Combine(ProgrammOrdner, "KalenderConnectorService.exe");
            File.Move(dienst, dienst + ".weg");
            try
            {
                aktion();
            }
            finally
            {
                File.Move(dienst + ".weg", dienst);
            }
        }

        [Fact]
        public void Speichern_prüft_Lizenz_Felder_und_Zeilen_in_dieser_Reihenfolge()
        {
            // One license but two rows, plus an empty server box: the license check comes first,
            // so only its message appears.
            var zuViele = AusgefülltesFenster(1, new object[] { "A1", "Raum 1" }, new object[] { "B1", null });
            Feld<TextBox>(zuViele, "tbServer").Text = "";
            Assert.Contains("Sie haben versucht 2 Displays zu registrieren, sind aber nur für 1 lizenziert!", Speichere(zuViele));

            var meldungen = new[] { "Es muss ein Server und ein Port angegeben werden!", "Bitte geben Sie ein Standard Template ein!",
                "Bitte geben Sie einen Tobit Benutzernamen ein!", "Bitte geben Sie einen Tobit Passwort ein!", "Bitte geben Sie einen Tobit Server ein!" };
            // Round i blanks box i and every box after it, so box i is the first invalid one and
            // its message must appear; a single space counts as empty.
            for (int i = 0; i < Eingaben.Length; i++)
            {
                var fenster = AusgefülltesFenster(5);
                foreach (string name in Eingaben.Skip(i))
                    Feld<TextBox>(fenster, name).Text = " ";
                Assert.Contains(meldungen[i], Speichere(fenster));
            }

            // Enough licenses and valid boxes, but B1 has no room name.
            var falscheZeile = AusgefülltesFenster(5, new object[] { "A1", "Raum 1" }, new object[] { "B1", null });
            Assert.Contains("Es gibt falsch hinterlegte Displays!", Speichere(falscheZeile));
            var grid = Feld<DataGridView>(falscheZeile, "dgvZuordnung");
            // Only the invalid row is coloured red.
            Assert.Equal(Color.Red, grid.Rows[1].DefaultCellStyle.BackColor);
            Assert.NotEqual(Color.Red, grid.Rows[0].DefaultCellStyle.BackColor);
            // Nothing is saved while a row is invalid; the registry still holds the empty
            // configuration from Fenster.
            Assert.Empty(RegistryManager.GetKonfiguration().Displays);
        }

        [Fact]
        public void Die_Template_Auswahl_behält_nur_den_Dateinamen()
        {
            string ordner = NeuerOrdner();
            // The file exists so the file dialog can select it.
            File.WriteAllText(Path.Combine(ordner, "gewählt.xsl"), "<xsl/>");
            var fenster = Fenster(NeueLizenz(5));

            using (new Dialoge(f =>
            {
                // In the open file dialog, the editable file-name combo box gets the full path.
                // The first enabled button with text and no DialogResult is then clicked to
                // confirm.
                Dialoge.Alle(f).OfType<ComboBox>().First(c => c.Enabled && c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.Combine(ordner, "gewählt.xsl");
                Dialoge.Alle(f).OfType<Button>().First(b => b.DialogResult == DialogResult.None && b.Enabled && b.Text != "").PerformClick();
                // Returning None leaves closing to the clicked button.
                return DialogResult.None;
            }))
            {
                Rufe(fenster, "btnSearchTemplate_Click", null, EventArgs.Empty);
            }

            // Only the file name reaches the text box, without the folder part.
            Assert.Equal("gewählt.xsl", Feld<TextBox>(fenster, "tbDefaultTemplate").Text);
        }

        [Fact]
        public void Statusleiste_und_Dienstmenü_folgen_dem_Dienst()
        {
            var fenster = Fenster(NeueLizenz(5));
            var status = Feld<ToolStripStatusLabel>(fenster, "lblServerStatus");
            // Enabled state of start, stop and restart as a comma list, for example
            // "True,False,False" for a stopped service.
            Func<string> menü = () => string.Join(",", new[] { "startToolStripMenuItem", "dienstAnhaltenToolStripMenuItem", "dienstNeustartenToolStripMenuItem" }.Select(n => Feld<ToolStripMenuItem>(fenster, n).Enabled));
            // SetServerStatusLabel re-reads the service state; it is called by hand before each
            // check.
            Action prüfe = () => Rufe(fenster, "SetServerStatusLabel");

            OhneDienst(() =>
            {
                prüfe();
                Assert.Equal("Dienst nicht installiert.", status.Text);
                // Without the service executable, every service entry is disabled.
                Assert.Equal("False,False,False", menü());
            });

            prüfe();
            Assert.Equal("Dienst gestoppt.", status.Text);
            // A stopped service shows a status image and only Start is enabled.
            Assert.NotNull(status.Image);
            Assert.Equal("True,False,False", menü());

            // Starts the service through the menu handler, then polls until the label reports it
            // running.
            Rufe(fenster, "startToolStripMenuItem_Click", null, EventArgs.Empty);
            try
            {
                Warte(() => { prüfe(); return status.Text == "Dienst läuft."; });
                Assert.Equal("False,True,True", menü());
                // This lock file holds the running service's process entry; a restart must replace
                // it with a different one.
                string sperre = Path.Combine(Path.GetTempPath(), "KalenderConnectorService.exe.lock");
                string prozess = File.ReadAllText(sperre);

                Rufe(fenster, "dienstNeustartenToolStripMenuItem_Click", null, EventArgs.Empty);
                Warte(() => File.Exists(sperre) && File.ReadAllText(sperre) != prozess);
            }
            finally
            {
                // Stops the service even after a failed assertion, so no service is left running.
                Rufe(fenster, "dienstAnhaltenToolStripMenuItem_Click", null, EventArgs.Empty);
            }
            prüfe();
            Assert.Equal("Dienst gestoppt.", status.Text);
        }

        [Fact]
        public void Über_zeigt_Name_und_Version()
        {
            var fenster = Fenster(NeueLizenz(5));
            using (var dialoge = new Dialoge(f => DialogResult.OK))
            {
                Rufe(fenster, "tsbAbout_Click", null, EventArgs.Empty);
                // The expected text uses Environment.NewLine, as About does, so it matches on any
                // platform.
                Assert.Contains("KalenderConnector\r\nVersion 1.0.0.0".Replace("\r\n", Environment.NewLine), dialoge.Texte.Single());
            }
        }

        [Fact]
        public void Hilfe_liegt_im_Programmordner_und_meldet_wenn_sie_nicht_zu_öffnen_ist()
        {
            // The manual must lie in the program folder.
            Assert.True(File.Exists(Path.Combine(ProgrammOrdner, "KalenderConnector.pdf")));
            var fenster = Fenster(NeueLizenz(5));
            string vorher = Environment.CurrentDirectory;
            // In an empty current folder the help file cannot be found, so opening it fails and
            // the error message appears; the old folder is restored in finally.
            Environment.CurrentDirectory = NeuerOrdner();
            try
            {
                using (var dialoge = new Dialoge(f => DialogResult.OK))
                {
                    Rufe(fenster, "tsbHelp_Click", null, EventArgs.Empty);
                    Assert.Contains("Die Hilfe konnte nicht geöffnet werden!", dialoge.Texte.Single());
                }
            }
            finally
            {
                Environment.CurrentDirectory = vorher;
            }
        }

        [Fact]
        public void Das_Lizenzmenü_zeigt_die_Dialoge_und_meldet_die_Ablehnung_des_Servers()
        {
            var fenster = Fenster(NeueLizenz(5));
            var senke = new Senke();
            // Errors reported through Program.ErrorHandler go to the sink so the license server's
            // message can be read.
            Program.ErrorHandler = new ErrorHandler().Serilog(new LoggerConfiguration().WriteTo.Sink(senke).CreateLogger());
            // Save is disabled first, so the assertion below sees the license handlers enable it
            // again.
            Feld<Button>(fenster, "btnSave").Enabled = false;

            // Informationen dialogs are confirmed and all others cancelled, so the activation
            // dialog opens and is abandoned.
            using (var dialoge = new Dialoge(f => f is Informationen ? DialogResult.OK : DialogResult.Cancel))
            {
                Rufe(fenster, "tsMenuItemLoadLicense_Click", null, EventArgs.Empty);
                Rufe(fenster, "tsMenuItemCheckLicense_Click", null, EventArgs.Empty);
                // Texte[0] is the activation dialog, and Texte[1] the information dialog with
                // license type and feature values.
                Assert.StartsWith("Lizenz aktivieren", dialoge.Texte[0]);
                Assert.Contains("Lizenztyp: Vollversion", dialoge.Texte[1]);
                Assert.Contains("Feature 3: 5", dialoge.Texte[1]);
            }
            Assert.True(Feld<Button>(fenster, "btnSave").Enabled);

            Feld<Button>(fenster, "btnSave").Enabled = false;
            // The license update runs asynchronously; a Windows Forms context lets work posted
            // back to the UI context run while the test polls for Save.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Rufe(fenster, "lizenzAktualisierenToolStripMenuItem_Click", null, EventArgs.Empty);
            Warte(() => Feld<Button>(fenster, "btnSave").Enabled);
            // Exactly one error is logged: the license server's rejection of the validation
            // request.
            Assert.Equal("Der Lizenzserver hat die Anfrage \"Validieren\" abgelehnt.", senke.Meldungen.Single());
        }

        [Fact]
        public void Die_Lizenz_bestimmt_Bedienbarkeit_Zeilengrenze_und_Zähler()
        {
            // Two stored rows under a three-display limit.
            Konfiguration zweiZeilen = NeueKonfiguration("/tobit", 8001, new Display { LabelId = "A1", RaumName = "R" }, new Display { LabelId = "A2", RaumName = "R" });
            var begrenzt = Fenster(NeueLizenz(3), zweiZeilen);
            Rufe(begrenzt, "PrüfeLizenzFeatures");
            var grid = Feld<DataGridView>(begrenzt, "dgvZuordnung");
            // Below the limit rows may be added, and the counter shows used/licensed.
            Assert.True(grid.AllowUserToAddRows);
            Assert.Equal("2/3", Feld<Label>(begrenzt, "lblDisplayCount").Text);
            grid.Rows.Add("A3", "R");
            // A third row and a recount reach the limit, which stops adding rows but keeps Save
            // enabled.
            Rufe(begrenzt, "UpdateDisplayCount");
            Assert.False(grid.AllowUserToAddRows);
            Assert.Equal("3/3", Feld<Label>(begrenzt, "lblDisplayCount").Text);
            Assert.True(Feld<Button>(begrenzt, "btnSave").Enabled);

            // int.MaxValue displays appears as unlimited in the counter.
            var unbegrenzt = Fenster(NeueLizenz(int.MaxValue), zweiZeilen);
            Rufe(unbegrenzt, "PrüfeLizenzFeatures");
            Assert.Equal("2/Unbegrenzt", Feld<Label>(unbegrenzt, "lblDisplayCount").Text);

            // A demo license with zero displays still allows adding rows and hides the counter.
            var demo = Fenster(NeueLizenz(0, License.LicenseType.Demo));
            Rufe(demo, "PrüfeLizenzFeatures");
            Assert.True(Feld<DataGridView>(demo, "dgvZuordnung").AllowUserToAddRows);
            Assert.False(Feld<Label>(demo, "lblDisplayCount").Visible);

            // Without a license, exactly one message is shown. Every control whose text is not
            // "toolstrip" is disabled, the main menu stays usable and the service drop-down is
            // off.
            var ohne = Fenster(null);
            using (var dialoge = new Dialoge(f => DialogResult.OK))
            {
                Rufe(ohne, "PrüfeLizenzFeatures");
                Assert.Single(dialoge.Texte);
            }
            Assert.All(ohne.Controls.Cast<Control>().Where(c => c.Text != "toolstrip"), c => Assert.False(c.Enabled));
            Assert.True(Feld<ToolStrip>(ohne, "mainMenu").Enabled);
            Assert.False(Feld<ToolStripDropDownButton>(ohne, "tsDropDownService").Enabled);
            Assert.False(Feld<DataGridView>(ohne, "dgvZuordnung").AllowUserToAddRows);
        }
    }
}
