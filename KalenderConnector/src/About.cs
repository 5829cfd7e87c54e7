/*
 * Shows the running assembly's name and version in a fixed-size box centred on its owner. The
 * single OK button is both accept and cancel button, so Enter, Escape and a click all close it
 * with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace KalenderConnector
{
    /// <summary>
    /// Über-Dialog: Programmname und Version
    /// </summary>
    public class About : Form
    {
        public About()
        {
            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            this.Text = "Über KalenderConnector";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(260, 100);
            // Name and version sit on two lines joined by Environment.NewLine.
            this.Controls.Add(new Label { Text = $"{assembly.Name}{Environment.NewLine}Version {assembly.Version}", Location = new Point(12, 12), Size = new Size(236, 40) });
            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(173, 65) };
            this.Controls.Add(btnOk);
            this.AcceptButton = btnOk;
            this.CancelButton = btnOk;
        }
    }
}
