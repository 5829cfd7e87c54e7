// Stand-in für die Dialoge aus License.UI der Lizenzbibliothek des Herstellers:
// Register, Aktivieren und Informationen. Register und Aktivieren senden die Eingaben an den
// Lizenzserver, der hier immer ablehnt; die Ablehnung steht im Dialog, der offen bleibt.
namespace License.UI
{
    using License.Library;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    public enum RegisterType
    {
        Nutzer,
    }

    public class LizenzDialog : Form
    {
        private readonly string anfrage;
        private readonly Dictionary<string, TextBox> felder = new Dictionary<string, TextBox>();
        private readonly Label lblAntwort = new Label { AutoSize = false, ForeColor = Color.DarkRed };

        protected LizenzDialog(Manager manager, string titel, string anfrage, params string[] feldNamen)
        {
            this.anfrage = anfrage;
            Text = titel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 90 + feldNamen.Length * 28);
            int y = 12;
            foreach (string name in feldNamen)
            {
                Controls.Add(new Label { Text = name, Location = new Point(12, y + 3), AutoSize = true });
                felder[name] = new TextBox { Location = new Point(110, y), Width = 238 };
                Controls.Add(felder[name]);
                y += 28;
            }
            lblAntwort.SetBounds(12, y, 336, 36);
            Button btnOk = new Button { Text = "OK", Location = new Point(192, y + 40) };
            Button btnAbbrechen = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Location = new Point(273, y + 40) };
            btnOk.Click += BtnOk_Click;
            Controls.AddRange(new Control[] { lblAntwort, btnOk, btnAbbrechen });
            AcceptButton = btnOk;
            CancelButton = btnAbbrechen;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            try
            {
                LizenzServer.Senden(anfrage, felder.ToDictionary(f => f.Key, f => f.Value.Text));
                DialogResult = DialogResult.OK;
            }
            catch (LizenzServerException ex)
            {
                lblAntwort.Text = ex.Message;
            }
        }
    }

    public class Register : LizenzDialog
    {
        public Register(Manager manager, Enum feature, RegisterType registerType)
            : base(manager, "Registrierung", $"Registrieren ({registerType}, Feature {feature})", "Name", "Firma", "E-Mail")
        {
        }
    }

    public class Aktivieren : LizenzDialog
    {
        public Aktivieren(Manager manager, Enum feature)
            : base(manager, "Lizenz aktivieren", $"Aktivieren (Feature {feature})", "Lizenzschlüssel")
        {
        }
    }

    public class Informationen : Form
    {
        public Informationen(Manager manager)
        {
            Text = "Lizenzinformationen";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 140);
            string text = manager.Lizenz == null
                ? "Es ist keine Lizenz geladen."
                : $"Lizenztyp: {manager.Lizenz.LicenseType}" + string.Concat(manager.Lizenz.Features.Select(f => $"{Environment.NewLine}Feature {f.Key}: {f.Value}"));
            Controls.Add(new Label { Text = text, Location = new Point(12, 12), Size = new Size(276, 80) });
            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(213, 105) };
            Controls.Add(btnOk);
            AcceptButton = btnOk;
            CancelButton = btnOk;
        }
    }
}
