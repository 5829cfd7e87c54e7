/*
 * Windows Forms window that edits the connector's stored configuration, controls the Windows
 * service named by ServiceName, and enforces the licence held by Program._manager. The constructor
 * reads a Konfiguration through RegistryManager into the text boxes and the display grid. Save
 * validates the fields and the grid rows, builds a new Konfiguration, writes it back and offers to
 * restart the service. On Load a background thread starts polling the service status about every
 * 200 ms and marshals label and menu updates onto the UI thread, while registration is forced and
 * the licence is validated online. PrüfeLizenzFeatures and UpdateDisplayCount run again after each
 * licence action and grid row change, so the enabled state and the row limit follow the licence
 * the manager currently holds.
 */
using KalenderConnectorLibrary;
using License;
using License.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace KalenderConnector
{
    /// <summary>
    /// KalenderConnector Main Window
    /// </summary>
    public class KalenderConnector : Form
    {
        #region Constants
        /// <summary>
        /// Windows Service Name
        /// </summary>
        private const string ServiceName = "KalenderConnectorService";
        #endregion

        #region Properties
        /// <summary>
        /// Diese Eigenschft dient um den Statuswatcher anzuhalten
        /// </summary>
        public bool StopServiceWatcher { get; set; } = false;
        /// <summary>
        /// Thread als Watcher für den Dienst der Software
        /// </summary>
        private Thread serviceWatcher { get; set; }
        /// <summary>
        /// RegistryManager um Konfigurationen aus der Registry zu laden.
        /// </summary>
        public RegistryManager RegManager { get; set; } = new RegistryManager();

        /// <summary>
        /// Property <see langword="true" /> wenn Dienst installiert ist.
        /// </summary>
        private bool DienstInstalled => ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(ServiceName));
        #endregion

        #region Constructors
        /// <summary>
        /// Eine Instanz des Konfigurationsfensters starten
        /// </summary>
        public KalenderConnector()
        {

            InitializeComponent();

            // The stored configuration is read once, when the form is constructed. Values saved
            // later by other means are only picked up by a new instance of this form.
            Konfiguration currentKonfig = RegistryManager.GetKonfiguration();

            // The designer default template name is kept when no template is stored.
            if (!string.IsNullOrWhiteSpace(currentKonfig.DefaultTemplateFile))
                this.tbDefaultTemplate.Text = currentKonfig.DefaultTemplateFile;
            // Address and port overwrite the designer defaults without any check, unlike the
            // template name above.
            this.tbServer.Text = currentKonfig.Addresse;
            this.nudPort.Value = currentKonfig.Port;
            // NumericUpDown throws ArgumentOutOfRangeException for a value outside its Minimum and
            // Maximum. nudInterval accepts 5 to 1440 and nudPort accepts 0 to 100000, so a stored
            // value beyond those limits makes these assignments throw.
            this.nudInterval.Value = currentKonfig.CheckIntervall;
            this.tbUsername.Text = currentKonfig.Username;
            // A stored empty password is left empty rather than passed to Decrypt.
            this.tbPassword.Text = currentKonfig.Password.Length > 0 ? Konfiguration.Decrypt(currentKonfig.Password) : "";
            this.tbTobitServer.Text = currentKonfig.TobitServer;
            // The two language texts are copied as they are. Save does not check them, so they may
            // be stored empty.
            this.tbCurrentlyNoDate.Text = currentKonfig.LanguageCurrentlyNoDate;
            this.tbTodayNoDate.Text = currentKonfig.LanguageTodayNoDate;
            //re-populate
            foreach (Display display in currentKonfig.Displays)
            {
                // The value order must match the column order LabelID, RoomName, TobitPath,
                // Template, because Display.FromRow reads the same rows back when saving.
                this.dgvZuordnung.Rows.Add(new object[]{
                            display.LabelId,
                            display.RaumName,
                            display.Tobit,
                            display.Template
                        });
            }
            //Tool Tips traurig aber standard
            MyToolTip.SetToolTip(this.tbDefaultTemplate, "Pfad zur Template Datei" + Environment.NewLine +
                                                            "Dieses Template wird genutzt, wenn kein anderes spezifiziert wurde" + Environment.NewLine + Environment.NewLine +
                                                            "Das Template muss sich in Ihrer Wireless ePaper Server Installation unter WePD-Server/data/template/ befinden!");
            // These tooltips give the same defaults that the designer puts into the server and
            // port fields.
            MyToolTip.SetToolTip(this.tbServer, "Die IPv4 Addresse des Wireless ePaper Servers (Standard: 127.0.0.1)");
            MyToolTip.SetToolTip(this.nudPort, "Der Port des Wireless ePaper Servers (Standard: 8001)");
            MyToolTip.SetToolTip(this.nudInterval, "Das Interval in Minuten wie oft die ESL Schilder neu geladen werden sollen");
            // Sets the add-row permission and the counter label from the rows just loaded.
            UpdateDisplayCount();
        }

        #endregion

        #region GuiFunctions

        /// <summary>
        /// Re-applies licence state: it forces registration, enables or disables the whole form
        /// depending on IsValid, then recomputes the display limit.
        /// </summary>
        public void PrüfeLizenzFeatures()
        {
            // With a licence already loaded this call does nothing. Otherwise it blocks in the
            // registration dialog until that succeeds or the process exits.
            ForceRegister();

            // An invalid licence disables every control except the toolbar. A valid one enables
            // them all again, which also undoes a disable from an earlier check.
            if (!Program._manager.IsValid())
            {
                this.DisableControls(this, false);
            }
            else
            {
                this.DisableControls(this, true);
            }

            // This runs last so the row limit and the counter use the display count of the licence
            // just checked.
            UpdateDisplayCount();
        }

        /// <summary>
        /// Recursively sets Enabled on every control and its children. The control whose Text
        /// equals the toolbar's text is skipped, so the toolbar, and with it the licence menu,
        /// stays usable even when the licence is invalid.
        /// </summary>
        private void DisableControls(Control control, bool enabled = false)
        {
            // Only direct children are visited here. Nested controls, such as the text boxes
            // inside the group boxes, are reached through the recursive call.
            foreach (Control c in control.Controls)
            {
                if (c.Text == mainMenu.Text)
                {

                }
                else
                {
                    // Each child's own Enabled flag is set, not only the container's. Re-enabling
                    // therefore restores every level, not just the outer one.
                    c.Enabled = enabled;
                    if (c.HasChildren)
                        DisableControls(c, enabled);
                }
            }

            // The service drop-down is a ToolStripItem, not a Control, so the recursion never
            // reaches it and it is set here explicitly.
            tsDropDownService.Enabled = enabled;
        }

        /// <summary>
        /// Anzahl der Zeilen ermitteln
        /// </summary>
        /// <returns></returns>
        private int GetRowCount()
        {
            // This count includes the new-row placeholder while AllowUserToAddRows is on. For
            // example, 3 entered rows give 4.
            return dgvZuordnung.RowCount;
        }

        /// <summary>
        /// The checks run in order: licence count, server and port, default template, user name,
        /// password, second server. The first check that fails shows a message and ends the
        /// handler. Only when every field passes are the grid rows converted, and only when all
        /// rows convert is anything written.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            int rowCount = GetRowCount();

            // rowCount is the raw grid RowCount and is compared against the licensed number of
            // displays before any other field is checked.
            if (Program._manager.GetFeatureCount(Features.Display) < rowCount)
            {
                // In this case nothing is saved and the grid is left as it is.
                MessageBox.Show($"Sie haben versucht {rowCount} Displays zu registrieren, sind aber nur für {Program._manager.GetFeatureCount(Features.Display)} lizenziert!"
                + $" Bitte kontaktieren Sie den Vertrieb für kostenlose Display Lizenzen per Telefon unter 01234-567890-00",
                                "Fehler in den Einstellungen", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // The designer allows ports up to 100000, so a port outside 1 to 65535 is rejected
                // here.
                if (string.IsNullOrWhiteSpace(tbServer.Text) || nudPort.Value <= 0 || nudPort.Value > IPEndPoint.MaxPort)
                {
                    MessageBox.Show("Es muss ein Server und ein Port angegeben werden!", "Fehler in den Einstellungen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (string.IsNullOrWhiteSpace(tbDefaultTemplate.Text))
                {
                    MessageBox.Show("Bitte geben Sie ein Standard Template ein!", "Fehler in den Einstellungen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (string.IsNullOrWhiteSpace(tbUsername.Text))
                {
                    MessageBox.Show("Bitte geben Sie einen Tobit Benutzernamen ein!", "Fehler in den Einstellungen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (string.IsNullOrWhiteSpace(tbPassword.Text))
                {
                    // IsNullOrWhiteSpace treats whitespace as empty, so a password made only of
                    // spaces is rejected just like an empty one.
                    MessageBox.Show("Bitte geben Sie einen Tobit Passwort ein!", "Fehler in den Einstellungen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (string.IsNullOrWhiteSpace(tbTobitServer.Text))
                {
                    MessageBox.Show("Bitte geben Sie einen Tobit Server ein!", "Fehler in den Einstellungen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {

                    // Displays are collected in grid order, so the stored list keeps the order the
                    // rows have on screen.
                    List<Display> displays = new List<Display>();
                    // The loop does not stop at the first bad row, so every row that fails to
                    // convert is marked red in the same pass.
                    bool hasErrors = false;
                    // With AllowUserToAddRows on, the grid's last row is the empty new-row
                    // placeholder, so it is left out. Example: 3 entered rows plus the placeholder
                    // give RowCount 4, and the loop reads rows 0 to 2.
                    int rows = dgvZuordnung.AllowUserToAddRows ? dgvZuordnung.RowCount - 1 : dgvZuordnung.RowCount;
                    for (int i = 0; i < rows; i++)
                    {
                        DataGridViewRow row = dgvZuordnung.Rows[i];

                        // FromRow returns null for a row it cannot turn into a Display. That row
                        // is painted red and nothing at all is saved until every row converts.
                        var nextDisplay = Display.FromRow(row);
                        if (nextDisplay != null)
                            displays.Add(nextDisplay);
                        else
                        {
                            row.DefaultCellStyle.BackColor = Color.Red;
                            hasErrors = true;
                        }
                    }

                    if (hasErrors)
                        MessageBox.Show("Es gibt falsch hinterlegte Displays!", "Fehler in den Einstellungen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                    {
                        // A new Konfiguration is built only from what the form shows, so every
                        // stored value is replaced, including those the user did not touch.
                        Konfiguration currentKonfig = new Konfiguration();
                        currentKonfig.Addresse = tbServer.Text;
                        // The port was already checked to lie between 1 and 65535, so the cast
                        // from decimal to int cannot overflow.
                        currentKonfig.Port = (int)nudPort.Value;
                        // The interval is limited to 5 to 1440 minutes by the control's Minimum
                        // and Maximum.
                        currentKonfig.CheckIntervall = (int)nudInterval.Value;
                        // After a browse this is only a file name without a folder, as
                        // btnSearchTemplate_Click stores it.
                        currentKonfig.DefaultTemplateFile = tbDefaultTemplate.Text;
                        currentKonfig.Displays = displays;
                        currentKonfig.Username = tbUsername.Text;
                        // The password is stored encrypted. The constructor reverses this with
                        // Decrypt when it loads.
                        currentKonfig.Password = Konfiguration.Encrypt(tbPassword.Text);
                        currentKonfig.TobitServer = tbTobitServer.Text;
                        currentKonfig.LanguageTodayNoDate = tbTodayNoDate.Text;
                        currentKonfig.LanguageCurrentlyNoDate = tbCurrentlyNoDate.Text;

                        // The running service does not pick up the saved values until it restarts,
                        // which is why the dialog that follows offers a restart.
                        RegistryManager.SaveKonfiguration(currentKonfig);
                        DialogResult result = MessageBox.Show("Die Einstellungen wurden erfolgreich gespeichert!" +
                            Environment.NewLine + "Die Einstellungen werden erst übernommen nachdem der Dienst neu gestartet wurde." +
                            Environment.NewLine + "Möchten Sie den Dienst jetzt neu starten?", "Einstellungen gespeichert", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                        // A service that is not installed has no status to ask for and is not
                        // restarted.
                        if (result == DialogResult.Yes && DienstInstalled)
                        {
                            // Stop is only requested from Running or Paused, because
                            // ServiceController.Stop throws on a service that cannot be stopped.
                            // Stop does not wait for the status to change, so Start follows once
                            // the service has stopped.
                            if (serviceController1.Status == ServiceControllerStatus.Running || serviceController1.Status == ServiceControllerStatus.Paused)
                            {
                                serviceController1.Stop();
                                // WaitForStatus has no timeout here, so the UI thread blocks until
                                // the service reports Stopped. While it waits, the watcher's
                                // Invoke calls wait as well.
                                serviceController1.WaitForStatus(ServiceControllerStatus.Stopped);
                            }
                            serviceController1.Start();
                        }
                    }
                }
            }
        }

        private void btnSearchTemplate_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The filter string is a description and a pattern separated by '|', so only .xsl
            // files are listed.
            openFileDialog.Filter = "Templates (*.xsl)|*.xsl";

            // Cancelling the dialog leaves the current template text unchanged.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Only the file name is kept, not the full path. The tooltip says the template has
                // to be in the ePaper server's template folder, so the path on this machine would
                // be of no use.
                tbDefaultTemplate.Text = Path.GetFileName(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: start the status watcher, force registration, validate
        /// online, then apply the licence to the controls. Being async void, any exception that is
        /// not caught here goes to the UI thread's exception handling instead of to a caller.
        /// </summary>
        private async void KalenderConnector_Load(object sender, EventArgs e)
        {
            //Start Thread einrichten etc
            this.serviceWatcher = new Thread(ServiceStatusWatcher);
            // As a background thread it does not keep the process alive after the form closes.
            this.serviceWatcher.IsBackground = true;
            // The name identifies the thread in a debugger's thread list.
            this.serviceWatcher.Name = "ServiceStatusWatcher";
            // The watcher calls Invoke on mainMenu, and Invoke needs a window handle. That handle
            // exists by the time Load is raised, which is why the thread starts here and not in
            // the constructor.
            this.serviceWatcher.Start();

            // Registration is forced before online validation, so ValidateAsync always runs with a
            // licence present. Cancelling registration ends the process.
            this.ForceRegister();
            try
            {
                // While validation is awaited, control returns to the message loop, so the form
                // keeps responding and the watcher keeps updating the status.
                await Program._manager.ValidateAsync();
            }
            catch (Exception ex)
            {
                Program.ErrorHandler.Run(ex);
            }
            // This runs even when validation failed and was handled, so the controls always
            // reflect the licence state the manager holds.
            this.PrüfeLizenzFeatures();
        }

        /// <summary>
        /// Returns false while no licence is loaded. Otherwise the answer comes from the licence
        /// type's IsFree.
        /// </summary>
        private bool IsFree()
        {
            if (Program._manager.Lizenz != null)
            {
                return Program._manager.Lizenz.LicenseType.IsFree();
            }
            return false;
        }

        /// <summary>
        /// Same loop as ForceRegister but with the activation dialog. OK continues, Cancel exits
        /// with code 1, and anything else repeats.
        /// </summary>
        private void ForceActivate()
        {
            if (null == Program._manager.Lizenz)
            {
                // One dialog instance is reused for every retry, so each ShowDialog shows the same
                // object again.
                Aktivieren aktivieren = new Aktivieren(Program._manager, Features.General) { Icon = Icon };
                // The do-while runs its body before the first test, so this initial Cancel is
                // overwritten before it is ever compared.
                DialogResult result = DialogResult.Cancel;
                do
                {
                    result = aktivieren.ShowDialog();
                    if (result == DialogResult.Cancel)
                    {
                        // Environment.Exit ends the process at once, without the normal close of
                        // this form. The background watcher thread ends with it.
                        Environment.Exit(1);
                    }
                }
                while (result != DialogResult.OK);
            }
        }

        /// <summary>
        /// This acts only while no licence is loaded. The dialog repeats until it returns OK.
        /// Cancel ends the process with exit code 1, and any other result shows the dialog again.
        /// </summary>
        private void ForceRegister()
        {
            if (null == Program._manager.Lizenz)
            {
                Register register = new Register(Program._manager, Features.General, RegisterType.Nutzer) { Icon = Icon };
                DialogResult result = DialogResult.Cancel;
                do
                {
                    result = register.ShowDialog();
                    if (result == DialogResult.Cancel)
                    {
                        Environment.Exit(1);
                    }
                }
                while (result != DialogResult.OK);
            }
        }

        /// <summary>
        /// This is the entry point of the background thread started in Load. It never sets controls
        /// directly and goes through SetServerStatusLabel for every update.
        /// </summary>
        private void ServiceStatusWatcher()
        {
            // Polls about every 200 ms until StopServiceWatcher is set. The thread also ends when
            // it is aborted on closing, or with the process, since it is a background thread.
            while (!StopServiceWatcher)
            {
                this.SetServerStatusLabel();
                // Invoke inside SetServerStatusLabel returns only after the UI thread has run the
                // update. The real period is therefore 200 ms plus that time, and updates never
                // queue up.
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// ServiceController caches Status, so the Refresh at the top is needed for each tick to
        /// see the current state instead of the first one read.
        /// </summary>
        private void SetServerStatusLabel()
        {
            // Hier den aktuellen Dienststatus holen
            this.serviceController1.Refresh();

            // The watcher thread calls this off the UI thread, so the update is marshalled through
            // Invoke. The else branch handles a call made on the UI thread itself. Both branches
            // must show the same status-to-menu mapping.
            if (mainMenu.InvokeRequired)
            {
                // Invoke runs the lambda on the UI thread and returns when it has finished, so the
                // lock is held for the whole update.
                lock (mainMenu)
                {
                    // Invoke takes a Delegate, and a lambda has no delegate type of its own, so
                    // the cast to MethodInvoker is required for this to compile.
                    mainMenu.Invoke((MethodInvoker)(() =>
                    {
                        // Each tick enumerates all installed services, so a service that is
                        // installed or removed while the window is open is picked up within one
                        // interval.
                        if (DienstInstalled)
                        {
                            // Status is read only after DienstInstalled is true, because
                            // ServiceController.Status throws InvalidOperationException for a
                            // service that does not exist. The mapping is as follows. Running,
                            // ContinuePending, PausePending and StartPending allow stop and
                            // restart. Paused also allows start. Stopped allows only start.
                            // StopPending and unknown states allow nothing. Only Running shows the
                            // online image.
                            switch (this.serviceController1.Status)
                            {
                                case ServiceControllerStatus.ContinuePending:
                                    lblServerStatus.Text = "Dienst wird fortgesetzt.";
                                    lblServerStatus.Image = Properties.Resources.paused;
                                    dienstAnhaltenToolStripMenuItem.Enabled = true;
                                    startToolStripMenuItem.Enabled = false;
                                    dienstNeustartenToolStripMenuItem.Enabled = true;
                                    break;
                                case ServiceControllerStatus.Paused:
                                    lblServerStatus.Text = "Dienst pausiert.";
                                    lblServerStatus.Image = Properties.Resources.paused;
                                    dienstAnhaltenToolStripMenuItem.Enabled = true;
                                    startToolStripMenuItem.Enabled = true;
                                    dienstNeustartenToolStripMenuItem.Enabled = true;
                                    break;
                                case ServiceControllerStatus.PausePending:
                                    lblServerStatus.Text = "Dienst wird pausiert.";
                                    lblServerStatus.Image = Properties.Resources.paused;
                                    dienstAnhaltenToolStripMenuItem.Enabled = true;
                                    startToolStripMenuItem.Enabled = false;
                                    dienstNeustartenToolStripMenuItem.Enabled = true;
                                    break;
                                case ServiceControllerStatus.Running:
                                    lblServerStatus.Text = "Dienst läuft.";
                                    lblServerStatus.Image = Properties.Resources.online;
                                    dienstAnhaltenToolStripMenuItem.Enabled = true;
                                    startToolStripMenuItem.Enabled = false;
                                    dienstNeustartenToolStripMenuItem.Enabled = true;
                                    break;
                                case ServiceControllerStatus.StartPending:
                                    lblServerStatus.Text = "Dienst wird gestartet.";
                                    dienstAnhaltenToolStripMenuItem.Enabled = true;
                                    startToolStripMenuItem.Enabled = false;
                                    dienstNeustartenToolStripMenuItem.Enabled = true;
                                    lblServerStatus.Image = Properties.Resources.paused;
                                    break;
                                case ServiceControllerStatus.Stopped:
                                    lblServerStatus.Text = "Dienst gestoppt.";
                                    dienstAnhaltenToolStripMenuItem.Enabled = false;
                                    startToolStripMenuItem.Enabled = true;
                                    dienstNeustartenToolStripMenuItem.Enabled = false;
                                    lblServerStatus.Image = Properties.Resources.offline;
                                    break;
                                case ServiceControllerStatus.StopPending:
                                    lblServerStatus.Text = "Dienst wird angehalten.";
                                    dienstAnhaltenToolStripMenuItem.Enabled = false;
                                    startToolStripMenuItem.Enabled = false;
                                    dienstNeustartenToolStripMenuItem.Enabled = false;
                                    lblServerStatus.Image = Properties.Resources.paused;
                                    break;
                                // ServiceControllerStatus has exactly the seven values handled
                                // above, so this branch runs only for a value outside that enum.
                                default:
                                    lblServerStatus.Text = "Status unbekannt.";
                                    dienstAnhaltenToolStripMenuItem.Enabled = false;
                                    startToolStripMenuItem.Enabled = false;
                                    dienstNeustartenToolStripMenuItem.Enabled = false;
                                    lblServerStatus.Image = Properties.Resources.offline;
                                    break;
                            }
                        }
                        else
                        {
                            // With no service installed, all three service menu items are
                            // disabled, because Start and Stop would have no service to act on.
                            lblServerStatus.Text = "Dienst nicht installiert.";
                            lblServerStatus.Image = Properties.Resources.offline;
                            startToolStripMenuItem.Enabled = false;
                            dienstAnhaltenToolStripMenuItem.Enabled = false;
                            dienstNeustartenToolStripMenuItem.Enabled = false;
                        }
                    }));
                }
            }
            else
            {
                // This branch runs whenever InvokeRequired is false. That is the case on the UI
                // thread, and also while mainMenu has no window handle yet or no longer has one.
                if (DienstInstalled)
                {
                    switch (this.serviceController1.Status)
                    {
                        case ServiceControllerStatus.ContinuePending:
                            lblServerStatus.Text = "Dienst wird fortgesetzt.";
                            lblServerStatus.Image = Properties.Resources.paused;
                            dienstAnhaltenToolStripMenuItem.Enabled = true;
                            startToolStripMenuItem.Enabled = false;
                            dienstNeustartenToolStripMenuItem.Enabled = true;
                            break;
                        case ServiceControllerStatus.Paused:
                            lblServerStatus.Text = "Dienst pausiert.";
                            lblServerStatus.Image = Properties.Resources.paused;
                            dienstAnhaltenToolStripMenuItem.Enabled = true;
                            startToolStripMenuItem.Enabled = true;
                            dienstNeustartenToolStripMenuItem.Enabled = true;
                            break;
                        case ServiceControllerStatus.PausePending:
                            lblServerStatus.Text = "Dienst wird pausiert.";
                            lblServerStatus.Image = Properties.Resources.paused;
                            dienstAnhaltenToolStripMenuItem.Enabled = true;
                            startToolStripMenuItem.Enabled = false;
                            dienstNeustartenToolStripMenuItem.Enabled = true;
                            break;
                        case ServiceControllerStatus.Running:
                            lblServerStatus.Text = "Dienst läuft.";
                            lblServerStatus.Image = Properties.Resources.online;
                            dienstAnhaltenToolStripMenuItem.Enabled = true;
                            startToolStripMenuItem.Enabled = false;
                            dienstNeustartenToolStripMenuItem.Enabled = true;
                            break;
                        case ServiceControllerStatus.StartPending:
                            lblServerStatus.Text = "Dienst wird gestartet.";
                            dienstAnhaltenToolStripMenuItem.Enabled = true;
                            startToolStripMenuItem.Enabled = false;
                            dienstNeustartenToolStripMenuItem.Enabled = true;
                            lblServerStatus.Image = Properties.Resources.paused;
                            break;
                        case ServiceControllerStatus.Stopped:
                            lblServerStatus.Text = "Dienst gestoppt.";
                            dienstAnhaltenToolStripMenuItem.Enabled = false;
                            startToolStripMenuItem.Enabled = true;
                            dienstNeustartenToolStripMenuItem.Enabled = false;
                            lblServerStatus.Image = Properties.Resources.offline;
                            break;
                        case ServiceControllerStatus.StopPending:
                            lblServerStatus.Text = "Dienst wird angehalten.";
                            dienstAnhaltenToolStripMenuItem.Enabled = false;
                            startToolStripMenuItem.Enabled = false;
                            dienstNeustartenToolStripMenuItem.Enabled = false;
                            lblServerStatus.Image = Properties.Resources.paused;
                            break;
                        default:
                            lblServerStatus.Text = "Status unbekannt.";
                            dienstAnhaltenToolStripMenuItem.Enabled = false;
                            startToolStripMenuItem.Enabled = false;
                            dienstNeustartenToolStripMenuItem.Enabled = false;
                            lblServerStatus.Image = Properties.Resources.offline;
                            break;
                    }
                }
                else
                {
                    lblServerStatus.Text = "Dienst nicht installiert.";
                    lblServerStatus.Image = Properties.Resources.offline;
                    startToolStripMenuItem.Enabled = false;
                    dienstAnhaltenToolStripMenuItem.Enabled = false;
                    dienstNeustartenToolStripMenuItem.Enabled = false;
                }
            }
        }

        /// <summary>
        /// The null-conditional covers a close before Load has created the thread. Only a thread
        /// that is still alive is aborted.
        /// </summary>
        private void KalenderConnector_FormClosing(object sender, FormClosingEventArgs e)
        {
            //Thread aufräumen
            if (serviceWatcher?.IsAlive == true)
                serviceWatcher?.Abort();
        }

        /// <summary>
        /// The watcher enables this item only for Stopped and Paused. Start sends the request and
        /// returns without waiting for Running, and the label catches up on later ticks.
        /// </summary>
        private void startToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.serviceController1.Start();
        }

        /// <summary>
        /// Stop also returns without waiting. The label moves through StopPending to Stopped as the
        /// watcher sees each state.
        /// </summary>
        private void dienstAnhaltenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.serviceController1.Stop();
        }

        private void dienstNeustartenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same restart sequence as after saving: a conditional Stop, waiting until the
            // service has stopped, then Start.
            if (serviceController1.Status == ServiceControllerStatus.Running || serviceController1.Status == ServiceControllerStatus.Paused)
            {
                serviceController1.Stop();
                // As in the save path, this wait blocks the UI thread until the service reports
                // Stopped.
                serviceController1.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            this.serviceController1.Start();
        }

        /// <summary>
        /// Shows the About dialog modally, so the main window waits until it is closed.
        /// </summary>
        private void tsbAbout_Click(object sender, EventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        /// <summary>
        /// The dialog result is ignored here. Licence features are re-applied after the dialog
        /// closes, whatever the user chose in it.
        /// </summary>
        private void tsMenuItemLoadLicense_Click(object sender, EventArgs e)
        {
            Aktivieren activate = new Aktivieren(Program._manager, Features.General) { Icon = this.Icon };
            activate.ShowDialog();
            this.PrüfeLizenzFeatures();
        }

        /// <summary>
        /// The information dialog receives the manager, and licence features are re-applied after
        /// it closes, whatever happened in it.
        /// </summary>
        private void tsMenuItemCheckLicense_Click(object sender, EventArgs e)
        {
            var license = new Informationen(Program._manager) { Icon = this.Icon };
            license.ShowDialog();
            this.PrüfeLizenzFeatures();
        }

        private void tsbHelp_Click(object sender, EventArgs e)
        {
            try
            {
                // The relative name is resolved against the current working directory and opened
                // with the program associated with PDF files. Any failure only shows a message.
                Process.Start("KalenderConnector.pdf");
            }
            catch (Exception)
            {
                MessageBox.Show("Die Hilfe konnte nicht geöffnet werden!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Aktualisiert die Ausgabe der maximalen anzahl an Displays.
        /// </summary>
        private void UpdateDisplayCount()
        {
            // Rows in use, without the placeholder for a new row, counted before the switch below.
            int rows = dgvZuordnung.AllowUserToAddRows ? dgvZuordnung.RowCount - 1 : dgvZuordnung.RowCount;
            // Example with 3 licensed displays: 3 entered rows plus the placeholder give RowCount
            // 4, so rows is 3 and canAdd is false. Switching AllowUserToAddRows off then removes
            // the placeholder, and RowCount becomes 3.
            var canAdd = rows < Program._manager.GetFeatureCount(Features.Display);
            // Adding rows stays allowed while the grid holds fewer rows than the licence permits,
            // and always in demo mode. Example: 2 rows with 3 licensed allows one more; 3 of 3
            // blocks new rows.
            dgvZuordnung.AllowUserToAddRows = canAdd || Program._manager.IstDemo();

            // The counter is hidden in demo mode, where adding rows is not limited.
            lblDisplayCount.Visible = !Program._manager.IstDemo();
            // The text shows rows in use over the licensed count, for example "2/5". A count of
            // int.MaxValue or more is shown as "Unbegrenzt". In demo mode the label is hidden.
            lblDisplayCount.Text = $"{rows}/{(Program._manager.GetFeatureCount(Features.Display) >= int.MaxValue ? "Unbegrenzt" : Program._manager.GetFeatureCount(Features.Display).ToString())}";
        }

        /// <summary>
        /// Aktualisiert die Lizenzdaten durch den Online-Abgleich
        /// </summary>
        private async void lizenzAktualisierenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // After a successful online check, the finally block re-applies licence features.
                // It also runs after a failure, so the form never keeps a stale enabled state.
                await Program._manager.ValidateAsync();
                // This message appears only when validation finished without an exception.
                MessageBox.Show("Lizenzdaten wurden erfolgreich aktualisiert.", "Aktualisieren", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Program.ErrorHandler.Run(ex);
            }
            finally
            {
                this.PrüfeLizenzFeatures();
            }
        }

        /// <summary>
        /// Keeps the row limit and the counter current after each user edit. Without this the
        /// placeholder row would stay after the licence limit is reached.
        /// </summary>
        private void dgvZuordnung_UserAddedRow(object sender, DataGridViewRowEventArgs e)
        {
            UpdateDisplayCount();
        }

        /// <summary>
        /// Deleting a row can bring the count back under the limit. Example: at 3 of 3 with no
        /// placeholder, deleting one gives 2, which is less than 3, so the placeholder row returns.
        /// </summary>
        private void dgvZuordnung_UserDeletedRow(object sender, DataGridViewRowEventArgs e)
        {
            UpdateDisplayCount();
        }
        #endregion

        #region WinFormsDesignerStuff
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the tooltip, so disposing it releases the tooltip as
            // well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // base.Dispose also disposes the form's child controls.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and layout and wires the event handlers. Several settings matter to
        /// the code above. mainMenu.Text is "toolstrip", the value DisableControls compares
        /// against. nudPort accepts 0 to 100000 with default 8001, and nudInterval accepts 5 to
        /// 1440 with default 5. serviceController1 is bound to the ServiceName constant. The grid
        /// columns are LabelID, RoomName, TobitPath and Template, in that order. Load, FormClosing,
        /// UserAddedRow and UserDeletedRow are connected to their handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KalenderConnector));
            this.mainMenu = new System.Windows.Forms.ToolStrip();
            this.tsDropDownService = new System.Windows.Forms.ToolStripDropDownButton();
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dienstAnhaltenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dienstNeustartenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbAbout = new System.Windows.Forms.ToolStripButton();
            this.tsbHelp = new System.Windows.Forms.ToolStripButton();
            this.tsDropDownLicense = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsMenuItemLoadLicense = new System.Windows.Forms.ToolStripMenuItem();
            this.tsMenuItemCheckLicense = new System.Windows.Forms.ToolStripMenuItem();
            this.lizenzAktualisierenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dgvZuordnung = new System.Windows.Forms.DataGridView();
            this.LabelID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RoomName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TobitPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Template = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblPlatzhalter = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblServerStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.btnSave = new System.Windows.Forms.Button();
            this.tbServer = new System.Windows.Forms.TextBox();
            this.nudPort = new System.Windows.Forms.NumericUpDown();
            this.lblServer = new System.Windows.Forms.Label();
            this.lblPort = new System.Windows.Forms.Label();
            this.tbDefaultTemplate = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnSearchTemplate = new System.Windows.Forms.Button();
            this.lblDefaultTemplate = new System.Windows.Forms.Label();
            this.serviceController1 = new System.ServiceProcess.ServiceController();
            this.nudInterval = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.MyToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tbUsername = new System.Windows.Forms.TextBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.tbTobitServer = new System.Windows.Forms.TextBox();
            this.lblTobitServer = new System.Windows.Forms.Label();
            this.tbCurrentlyNoDate = new System.Windows.Forms.TextBox();
            this.lblLangCurrentlyNoDate = new System.Windows.Forms.Label();
            this.gbLanguage = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbTodayNoDate = new System.Windows.Forms.TextBox();
            this.lblDisplayCount = new System.Windows.Forms.Label();
            this.mainMenu.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvZuordnung)).BeginInit();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPort)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudInterval)).BeginInit();
            this.gbLanguage.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsDropDownService,
            this.tsbAbout,
            this.tsbHelp,
            this.tsDropDownLicense});
            this.mainMenu.Location = new System.Drawing.Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new System.Drawing.Size(800, 25);
            this.mainMenu.TabIndex = 0;
            this.mainMenu.Text = "toolstrip";
            // 
            // tsDropDownService
            // 
            this.tsDropDownService.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsDropDownService.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startToolStripMenuItem,
            this.dienstAnhaltenToolStripMenuItem,
            this.dienstNeustartenToolStripMenuItem});
            this.tsDropDownService.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsDropDownService.Name = "tsDropDownService";
            this.tsDropDownService.Size = new System.Drawing.Size(53, 22);
            this.tsDropDownService.Text = "Dienst";
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.startToolStripMenuItem.Text = "Dienst starten";
            this.startToolStripMenuItem.Click += new System.EventHandler(this.startToolStripMenuItem_Click);
            // 
            // dienstAnhaltenToolStripMenuItem
            // 
            this.dienstAnhaltenToolStripMenuItem.Name = "dienstAnhaltenToolStripMenuItem";
            this.dienstAnhaltenToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.dienstAnhaltenToolStripMenuItem.Text = "Dienst anhalten";
            this.dienstAnhaltenToolStripMenuItem.Click += new System.EventHandler(this.dienstAnhaltenToolStripMenuItem_Click);
            // 
            // dienstNeustartenToolStripMenuItem
            // 
            this.dienstNeustartenToolStripMenuItem.Name = "dienstNeustartenToolStripMenuItem";
            this.dienstNeustartenToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.dienstNeustartenToolStripMenuItem.Text = "Dienst neustarten";
            this.dienstNeustartenToolStripMenuItem.Click += new System.EventHandler(this.dienstNeustartenToolStripMenuItem_Click);
            // 
            // tsbAbout
            // 
            this.tsbAbout.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbAbout.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAbout.Name = "tsbAbout";
            this.tsbAbout.Size = new System.Drawing.Size(36, 22);
            this.tsbAbout.Text = "Über";
            this.tsbAbout.Click += new System.EventHandler(this.tsbAbout_Click);
            // 
            // tsbHelp
            // 
            this.tsbHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbHelp.Name = "tsbHelp";
            this.tsbHelp.Size = new System.Drawing.Size(36, 22);
            this.tsbHelp.Text = "Hilfe";
            this.tsbHelp.Click += new System.EventHandler(this.tsbHelp_Click);
            // 
            // tsDropDownLicense
            // 
            this.tsDropDownLicense.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsDropDownLicense.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsMenuItemLoadLicense,
            this.tsMenuItemCheckLicense,
            this.lizenzAktualisierenToolStripMenuItem});
            this.tsDropDownLicense.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsDropDownLicense.Name = "tsDropDownLicense";
            this.tsDropDownLicense.Size = new System.Drawing.Size(52, 22);
            this.tsDropDownLicense.Text = "Lizenz";
            this.tsDropDownLicense.ToolTipText = "Lizenz";
            // 
            // tsMenuItemLoadLicense
            // 
            this.tsMenuItemLoadLicense.Name = "tsMenuItemLoadLicense";
            this.tsMenuItemLoadLicense.Size = new System.Drawing.Size(182, 22);
            this.tsMenuItemLoadLicense.Text = "Lizenz aktivieren";
            this.tsMenuItemLoadLicense.Click += new System.EventHandler(this.tsMenuItemLoadLicense_Click);
            // 
            // tsMenuItemCheckLicense
            // 
            this.tsMenuItemCheckLicense.Name = "tsMenuItemCheckLicense";
            this.tsMenuItemCheckLicense.Size = new System.Drawing.Size(182, 22);
            this.tsMenuItemCheckLicense.Text = "Lizenzinformationen";
            this.tsMenuItemCheckLicense.Click += new System.EventHandler(this.tsMenuItemCheckLicense_Click);
            // 
            // lizenzAktualisierenToolStripMenuItem
            // 
            this.lizenzAktualisierenToolStripMenuItem.Name = "lizenzAktualisierenToolStripMenuItem";
            this.lizenzAktualisierenToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.lizenzAktualisierenToolStripMenuItem.Text = "Lizenz aktualisieren";
            this.lizenzAktualisierenToolStripMenuItem.Click += new System.EventHandler(this.lizenzAktualisierenToolStripMenuItem_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dgvZuordnung);
            this.groupBox1.Location = new System.Drawing.Point(12, 150);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(776, 255);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Zuordnung";
            // 
            // dgvZuordnung
            // 
            this.dgvZuordnung.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvZuordnung.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvZuordnung.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.LabelID,
            this.RoomName,
            this.TobitPath,
            this.Template});
            this.dgvZuordnung.Location = new System.Drawing.Point(6, 25);
            this.dgvZuordnung.Name = "dgvZuordnung";
            this.dgvZuordnung.Size = new System.Drawing.Size(764, 230);
            this.dgvZuordnung.TabIndex = 0;
            this.dgvZuordnung.UserAddedRow += new System.Windows.Forms.DataGridViewRowEventHandler(this.dgvZuordnung_UserAddedRow);
            this.dgvZuordnung.UserDeletedRow += new System.Windows.Forms.DataGridViewRowEventHandler(this.dgvZuordnung_UserDeletedRow);
            // 
            // LabelID
            // 
            this.LabelID.HeaderText = "Schild ID";
            this.LabelID.Name = "LabelID";
            // 
            // RoomName
            // 
            this.RoomName.HeaderText = "Raum Name";
            this.RoomName.Name = "RoomName";
            // 
            // TobitPath
            // 
            this.TobitPath.HeaderText = "Tobit Pfad";
            this.TobitPath.Name = "TobitPath";
            // 
            // Template
            // 
            this.Template.HeaderText = "Template";
            this.Template.Name = "Template";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblPlatzhalter,
            this.lblServerStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 440);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(800, 22);
            this.statusStrip1.TabIndex = 17;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblPlatzhalter
            // 
            this.lblPlatzhalter.Name = "lblPlatzhalter";
            this.lblPlatzhalter.Size = new System.Drawing.Size(702, 17);
            this.lblPlatzhalter.Spring = true;
            // 
            // lblServerStatus
            // 
            this.lblServerStatus.Image = global::KalenderConnector.Properties.Resources.online;
            this.lblServerStatus.Name = "lblServerStatus";
            this.lblServerStatus.Size = new System.Drawing.Size(83, 17);
            this.lblServerStatus.Text = "Dienst läuft";
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(707, 411);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 16;
            this.btnSave.Text = "Speichern";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // tbServer
            // 
            this.tbServer.Location = new System.Drawing.Point(18, 40);
            this.tbServer.Name = "tbServer";
            this.tbServer.Size = new System.Drawing.Size(140, 20);
            this.tbServer.TabIndex = 2;
            this.tbServer.Text = "127.0.0.1";
            // 
            // nudPort
            // 
            this.nudPort.Location = new System.Drawing.Point(191, 41);
            this.nudPort.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudPort.Name = "nudPort";
            this.nudPort.Size = new System.Drawing.Size(67, 20);
            this.nudPort.TabIndex = 4;
            this.nudPort.Value = new decimal(new int[] {
            8001,
            0,
            0,
            0});
            // 
            // lblServer
            // 
            this.lblServer.AutoSize = true;
            this.lblServer.Location = new System.Drawing.Point(15, 24);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new System.Drawing.Size(159, 13);
            this.lblServer.TabIndex = 1;
            this.lblServer.Text = "Lancom Wireless ePaper Server";
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(188, 24);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(26, 13);
            this.lblPort.TabIndex = 3;
            this.lblPort.Text = "Port";
            // 
            // tbDefaultTemplate
            // 
            this.tbDefaultTemplate.Location = new System.Drawing.Point(6, 32);
            this.tbDefaultTemplate.Name = "tbDefaultTemplate";
            this.tbDefaultTemplate.Size = new System.Drawing.Size(356, 20);
            this.tbDefaultTemplate.TabIndex = 4;
            this.tbDefaultTemplate.Text = "lcsconference_landscape.xsl";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnSearchTemplate);
            this.groupBox2.Controls.Add(this.lblDefaultTemplate);
            this.groupBox2.Controls.Add(this.tbDefaultTemplate);
            this.groupBox2.Location = new System.Drawing.Point(359, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(423, 65);
            this.groupBox2.TabIndex = 13;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Standard Einstellungen";
            // 
            // btnSearchTemplate
            // 
            this.btnSearchTemplate.Location = new System.Drawing.Point(370, 31);
            this.btnSearchTemplate.Name = "btnSearchTemplate";
            this.btnSearchTemplate.Size = new System.Drawing.Size(41, 20);
            this.btnSearchTemplate.TabIndex = 5;
            this.btnSearchTemplate.Text = "...";
            this.btnSearchTemplate.UseVisualStyleBackColor = true;
            this.btnSearchTemplate.Click += new System.EventHandler(this.btnSearchTemplate_Click);
            // 
            // lblDefaultTemplate
            // 
            this.lblDefaultTemplate.AutoSize = true;
            this.lblDefaultTemplate.Location = new System.Drawing.Point(6, 16);
            this.lblDefaultTemplate.Name = "lblDefaultTemplate";
            this.lblDefaultTemplate.Size = new System.Drawing.Size(125, 13);
            this.lblDefaultTemplate.TabIndex = 3;
            this.lblDefaultTemplate.Text = "Standard Template Datei";
            // 
            // serviceController1
            // 
            this.serviceController1.ServiceName = KalenderConnector.ServiceName;
            // 
            // nudInterval
            // 
            this.nudInterval.Location = new System.Drawing.Point(18, 79);
            this.nudInterval.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.nudInterval.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nudInterval.Name = "nudInterval";
            this.nudInterval.Size = new System.Drawing.Size(46, 20);
            this.nudInterval.TabIndex = 6;
            this.nudInterval.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 63);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(154, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Aktualisierungs Intervall (in min)";
            // 
            // tbUsername
            // 
            this.tbUsername.Location = new System.Drawing.Point(18, 124);
            this.tbUsername.Name = "tbUsername";
            this.tbUsername.Size = new System.Drawing.Size(140, 20);
            this.tbUsername.TabIndex = 10;
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new System.Drawing.Point(18, 109);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(102, 13);
            this.lblUsername.TabIndex = 9;
            this.lblUsername.Text = "Tobit Benutzername";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(164, 124);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(140, 20);
            this.tbPassword.TabIndex = 12;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(161, 108);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(77, 13);
            this.lblPassword.TabIndex = 11;
            this.lblPassword.Text = "Tobit Passwort";
            // 
            // tbTobitServer
            // 
            this.tbTobitServer.Location = new System.Drawing.Point(191, 79);
            this.tbTobitServer.Name = "tbTobitServer";
            this.tbTobitServer.Size = new System.Drawing.Size(100, 20);
            this.tbTobitServer.TabIndex = 8;
            // 
            // lblTobitServer
            // 
            this.lblTobitServer.AutoSize = true;
            this.lblTobitServer.Location = new System.Drawing.Point(188, 64);
            this.lblTobitServer.Name = "lblTobitServer";
            this.lblTobitServer.Size = new System.Drawing.Size(65, 13);
            this.lblTobitServer.TabIndex = 7;
            this.lblTobitServer.Text = "Tobit Server";
            // 
            // tbCurrentlyNoDate
            // 
            this.tbCurrentlyNoDate.Location = new System.Drawing.Point(6, 32);
            this.tbCurrentlyNoDate.Name = "tbCurrentlyNoDate";
            this.tbCurrentlyNoDate.Size = new System.Drawing.Size(185, 20);
            this.tbCurrentlyNoDate.TabIndex = 1;
            // 
            // lblLangCurrentlyNoDate
            // 
            this.lblLangCurrentlyNoDate.AutoSize = true;
            this.lblLangCurrentlyNoDate.Location = new System.Drawing.Point(3, 16);
            this.lblLangCurrentlyNoDate.Name = "lblLangCurrentlyNoDate";
            this.lblLangCurrentlyNoDate.Size = new System.Drawing.Size(138, 13);
            this.lblLangCurrentlyNoDate.TabIndex = 0;
            this.lblLangCurrentlyNoDate.Text = "Sprache: AktuellKeinTermin";
            // 
            // gbLanguage
            // 
            this.gbLanguage.Controls.Add(this.label2);
            this.gbLanguage.Controls.Add(this.tbTodayNoDate);
            this.gbLanguage.Controls.Add(this.lblLangCurrentlyNoDate);
            this.gbLanguage.Controls.Add(this.tbCurrentlyNoDate);
            this.gbLanguage.Location = new System.Drawing.Point(359, 83);
            this.gbLanguage.Name = "gbLanguage";
            this.gbLanguage.Size = new System.Drawing.Size(423, 64);
            this.gbLanguage.TabIndex = 15;
            this.gbLanguage.TabStop = false;
            this.gbLanguage.Text = "Sprache";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(197, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(135, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Sprache: HeuteKeinTermin";
            // 
            // tbTodayNoDate
            // 
            this.tbTodayNoDate.Location = new System.Drawing.Point(197, 32);
            this.tbTodayNoDate.Name = "tbTodayNoDate";
            this.tbTodayNoDate.Size = new System.Drawing.Size(185, 20);
            this.tbTodayNoDate.TabIndex = 3;
            // 
            // lblDisplayCount
            // 
            this.lblDisplayCount.AutoSize = true;
            this.lblDisplayCount.Location = new System.Drawing.Point(9, 416);
            this.lblDisplayCount.Name = "lblDisplayCount";
            this.lblDisplayCount.Size = new System.Drawing.Size(24, 13);
            this.lblDisplayCount.TabIndex = 18;
            this.lblDisplayCount.Text = "0/0";
            // 
            // KalenderConnector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 462);
            this.Controls.Add(this.lblDisplayCount);
            this.Controls.Add(this.gbLanguage);
            this.Controls.Add(this.lblTobitServer);
            this.Controls.Add(this.tbTobitServer);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.tbUsername);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.nudInterval);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.lblServer);
            this.Controls.Add(this.nudPort);
            this.Controls.Add(this.tbServer);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.mainMenu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "KalenderConnector";
            this.Text = "KalenderConnector";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.KalenderConnector_FormClosing);
            this.Load += new System.EventHandler(this.KalenderConnector_Load);
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvZuordnung)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPort)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudInterval)).EndInit();
            this.gbLanguage.ResumeLayout(false);
            this.gbLanguage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Its Text marks the toolbar that DisableControls leaves enabled, and it is the control
        /// the watcher thread uses for Invoke.
        /// </summary>
        private System.Windows.Forms.ToolStrip mainMenu;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// The column order here must match the value order the constructor adds and the rows that
        /// Display.FromRow reads on save.
        /// </summary>
        private System.Windows.Forms.DataGridView dgvZuordnung;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TextBox tbServer;
        /// <summary>
        /// The designer maximum is 100000. Save rejects anything above 65535 or below 1.
        /// </summary>
        private System.Windows.Forms.NumericUpDown nudPort;
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.TextBox tbDefaultTemplate;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnSearchTemplate;
        private System.Windows.Forms.Label lblDefaultTemplate;
        /// <summary>
        /// This is a ToolStripItem, so DisableControls sets its Enabled flag directly instead of
        /// reaching it through the recursion.
        /// </summary>
        private System.Windows.Forms.ToolStripDropDownButton tsDropDownService;
        private System.Windows.Forms.ToolStripButton tsbAbout;
        /// <summary>
        /// Shared by the watcher thread, which calls Refresh and reads Status, and by the UI
        /// handlers, which call Start, Stop and WaitForStatus.
        /// </summary>
        private System.ServiceProcess.ServiceController serviceController1;
        private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dienstAnhaltenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dienstNeustartenToolStripMenuItem;
        /// <summary>
        /// Written only by SetServerStatusLabel. The designer text and image are replaced on the
        /// first watcher tick.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel lblServerStatus;
        private System.Windows.Forms.ToolStripStatusLabel lblPlatzhalter;
        /// <summary>
        /// Interval in minutes, limited to 5 through 1440 by its Minimum and Maximum.
        /// </summary>
        private System.Windows.Forms.NumericUpDown nudInterval;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Created with the components container, so it is disposed in Dispose along with that
        /// container.
        /// </summary>
        private System.Windows.Forms.ToolTip MyToolTip;
        private System.Windows.Forms.TextBox tbUsername;
        private System.Windows.Forms.Label lblUsername;
        /// <summary>
        /// Masked with '*'. The constructor fills it with the decrypted value, and Save encrypts it
        /// again.
        /// </summary>
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox tbTobitServer;
        private System.Windows.Forms.Label lblTobitServer;
        private System.Windows.Forms.TextBox tbCurrentlyNoDate;
        private System.Windows.Forms.Label lblLangCurrentlyNoDate;
        private System.Windows.Forms.GroupBox gbLanguage;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbTodayNoDate;
        private System.Windows.Forms.ToolStripButton tsbHelp;
        private System.Windows.Forms.ToolStripDropDownButton tsDropDownLicense;
        private System.Windows.Forms.ToolStripMenuItem tsMenuItemLoadLicense;
        private System.Windows.Forms.ToolStripMenuItem tsMenuItemCheckLicense;
        private System.Windows.Forms.DataGridViewTextBoxColumn LabelID;
        private System.Windows.Forms.DataGridViewTextBoxColumn RoomName;
        private System.Windows.Forms.DataGridViewTextBoxColumn TobitPath;
        private System.Windows.Forms.DataGridViewTextBoxColumn Template;
        /// <summary>
        /// Shows rows in use over the licensed count, or "Unbegrenzt" as the limit. It is hidden in
        /// demo mode.
        /// </summary>
        private System.Windows.Forms.Label lblDisplayCount;
        private System.Windows.Forms.ToolStripMenuItem lizenzAktualisierenToolStripMenuItem;

        #endregion
    }
}
