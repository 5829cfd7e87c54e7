/*
 * Library tests. Display turns a label's current and next appointment into the task XML for the
 * e-paper server, and Termin reads appointments from calendar archives. Settings are stored in the
 * registry with an encrypted password, and WirelessDisplayServer posts tasks over HTTP. Many tests
 * first activate a temporary configuration with Verwende, because GetXml, GetFelder and Termin
 * read the calendar folder and language texts from it.
 */
using KalenderConnectorLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static KalenderConnector.Tests.Umgebung;

namespace KalenderConnector.Tests
{
    public class BibliothekTests
    {
        [Fact]
        public void GetXml_baut_den_Auftrag_des_Schilds()
        {
            // Label id and room name contain &, quotes and an apostrophe, so LoadXml would throw
            // if any attribute were left unescaped.
            var display = new Display("A&1", "Raum 'Süd'", "t.xsl", null);
            var xml = new XmlDocument();
            xml.LoadXml(display.GetXml(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("purpose1", "<Budget> & \"Plan\"") }));

            Assert.Equal("Update des Schild A&1", xml.DocumentElement.GetAttribute("title"));
            var task = (XmlElement)xml.SelectSingleNode("/TaskOrder/TemplateTask");
            Assert.Equal("A&1", task.GetAttribute("labelId"));
            Assert.Equal("t.xsl", task.GetAttribute("template"));
            Assert.Equal("Raum 'Süd'", ((XmlElement)task.SelectSingleNode("room")).GetAttribute("roomName"));
            Assert.Equal("<Budget> & \"Plan\"", ((XmlElement)task.SelectSingleNode("room/field[@key='purpose1']")).GetAttribute("value"));
            Assert.Equal("&amp;&apos;&quot;&lt;&gt;", Display.EscapeXmlContent("&'\"<>"));
        }

        [Fact]
        public void GetXml_ohne_Felder_liest_den_Kalender_des_Schilds()
        {
            string ordner = NeuerOrdner();
            // Offsets are start and end relative to now, so -1 to 5 makes this the running
            // appointment.
            Archiv(ordner, "raum.xml", NeuerTermin("1", -1, 5, "Planung"));
            Verwende(NeueKonfiguration(ordner, 8001));

            // Without a field list, GetXml reads the calendar named in Tobit from the configured
            // folder and builds the fields itself.
            string xml = new Display { LabelId = "A1", RaumName = "R", Template = "t.xsl", Tobit = "raum.xml" }.GetXml();

            Assert.Contains("<field key='purpose1' value='Planung'/>", xml);
        }

        [Fact]
        public void GetFelder_füllt_aktuellen_und_nächsten_Termin()
        {
            Verwende(new Konfiguration());
            Termin aktuell = NeuerTermin("1", -1, 5, "Planung", "Max");
            Termin nächster = NeuerTermin("2", 2, 3, "Abschluss", "Erika");

            var felder = Display.GetFelder(aktuell, nächster).ToDictionary(f => f.Key, f => f.Value);

            // Comparing Keys with an array checks the order in which GetFelder emits the fields as
            // well as their presence.
            Assert.Equal(new[] { "date", "time1", "purpose1", "chair1", "time2", "purpose2", "chair2" }, felder.Keys);
            Assert.Equal(DateTime.Now.ToString("dd.MM.yyyy"), felder["date"]);
            Assert.Equal(aktuell.Start.ToString("HH:mm:ss") + " - " + aktuell.Ende.ToString("HH:mm:ss"), felder["time1"]);
            Assert.Equal("Planung", felder["purpose1"]);
            Assert.Equal("Erika", felder["chair2"]);
        }

        [Fact]
        public void GetFelder_ohne_Termin_zeigt_die_Sprachtexte()
        {
            // The two language texts differ, so each assertion shows which one GetFelder picked.
            Verwende(new Konfiguration { LanguageCurrentlyNoDate = "Gerade frei", LanguageTodayNoDate = "Heute frei" });
            Termin gestern = new Termin(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(-1).AddHours(1), "Alt", "Max", new List<string>());

            // Index 1 is time1. With nothing next, the "today" text appears both without a current
            // appointment and when the one passed ended yesterday.
            Assert.Equal("Heute frei", Display.GetFelder(null, null)[1].Value);
            Assert.Equal("Heute frei", Display.GetFelder(gestern, null)[1].Value);
            // With only a next appointment, time1 gets the "currently" text, purpose1 (index 2)
            // stays empty and purpose2 (index 5) holds the next purpose.
            var nurNächster = Display.GetFelder(null, NeuerTermin("2", 2, 3, "Abschluss"));
            Assert.Equal("Gerade frei", nurNächster[1].Value);
            Assert.Equal("", nurNächster[2].Value);
            Assert.Equal("Abschluss", nurNächster[5].Value);
        }

        [Fact]
        public void Termine_des_Archivs_und_die_Regeln_für_aktuell_und_nächster()
        {
            string ordner = NeuerOrdner();
            // Entries are written out of order: "jetzt" spans now, "vorbei" is over, and "bald"
            // and "spät" lie ahead.
            Archiv(ordner, "raum.xml", NeuerTermin("spät", 30, 40), NeuerTermin("jetzt", -5, 5), NeuerTermin("bald", 10, 20), NeuerTermin("vorbei", -20, -10));
            // Nothing runs now in this archive, so there is no current appointment, but a next one
            // is still found.
            Archiv(ordner, "frei.xml", NeuerTermin("vorbei", -20, -10), NeuerTermin("bald", 10, 20), NeuerTermin("später", 30, 40));
            Verwende(NeueKonfiguration(ordner, 8001));

            List<Termin> alle = Termin.GetAlleTermine("raum.xml");
            // Sorted by start, past appointments included.
            Assert.Equal(new[] { "vorbei", "jetzt", "bald", "spät" }, alle.Select(t => t.Id));
            Assert.Equal(new[] { "Erika Musterfrau" }, alle[0].Für);
            Assert.Equal("jetzt", Termin.GetAktuellenTermin("raum.xml").Id);
            // The earliest future start wins, and the running appointment is not counted as next.
            Assert.Equal("bald", Termin.GetNächstenTermin("raum.xml").Id);
            Assert.Null(Termin.GetAktuellenTermin("frei.xml"));
            Assert.Equal("bald", Termin.GetNächstenTermin("frei.xml").Id);
        }

        [Fact]
        public void Einstellungen_in_der_Registry()
        {
            // Removing the key (no error if it is absent) makes the constructor write the
            // defaults; the default port is 8001.
            Registry.LocalMachine.DeleteSubKeyTree(RegistryManager.DefaultRegPath, false);
            new RegistryManager();
            Assert.Equal(8001, RegistryManager.GetKonfiguration().Port);

            Konfiguration gespeichert = NeueKonfiguration("/tobit", 9000, new Display { LabelId = "A1", RaumName = "R", Tobit = "raum.xml", Template = "" });
            RegistryManager.SaveKonfiguration(gespeichert);
            Konfiguration gelesen = RegistryManager.GetKonfiguration();

            Assert.Equal(Konfiguration.Serialize(gespeichert), Konfiguration.Serialize(gelesen));
            Assert.Equal("raum.xml", gelesen.Displays.Single().Tobit);
            // XML with an unexpected root element raises InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Konfiguration.Deserialize("<Einstellungen/>"));
        }

        [Fact]
        public void Passwort_wird_verschlüsselt_gespeichert()
        {
            byte[] verschlüsselt = Konfiguration.Encrypt("geheim");

            Assert.NotEqual(System.Text.Encoding.UTF8.GetBytes("geheim"), verschlüsselt);
            Assert.Equal("geheim", Konfiguration.Decrypt(verschlüsselt));
            // An empty string or an empty array is treated as missing and throws
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Konfiguration.Encrypt(""));
            Assert.Throws<ArgumentNullException>(() => Konfiguration.Decrypt(new byte[0]));
        }

        [Fact]
        public void Post_sendet_den_Auftrag_und_liefert_die_Transaktion()
        {
            string ordner = NeuerOrdner();
            int port = FreierPort();
            using (var server = EPaperServer(port, ordner))
            {
                try
                {
                    var wds = new WirelessDisplayServer("127.0.0.1", port);
                    string xml = new Display("A1", "R", "t.xsl", null).GetXml(new List<KeyValuePair<string, string>>());

                    // Post returns the transaction id the server answers; the counting replies 1,
                    // 2, 3 rule out a constant result.
                    Assert.Equal("1", wds.Post("A1", xml));
                    Assert.Equal("2", wds.Post("A1", xml));
                    Assert.Equal("3", wds.Post("A1", xml));
                    // The server keeps each label's task as <label>.xml, and it must equal the
                    // posted XML.
                    Assert.Equal(xml, File.ReadAllText(Path.Combine(ordner, "A1.xml")));
                    // An error status surfaces as WebException, whose Response carries the 400
                    // answer to a non-XML body.
                    var fehler = Assert.Throws<WebException>(() => wds.Request("POST", "/service/task", null, "kein xml"));
                    Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)fehler.Response).StatusCode);
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        [Fact]
        public void Display_aus_einer_Tabellenzeile()
        {
            var grid = new DataGridView();
            // Column names are the ones FromRow reads.
            foreach (string spalte in new[] { "LabelID", "RoomName", "TobitPath", "Template" })
                grid.Columns.Add(spalte, spalte);
            grid.Rows.Add("A1", "Raum 1", "raum.xml", "t.xsl");
            grid.Rows.Add("A2", "Raum 2", null, null);
            grid.Rows.Add("A3", null, "raum.xml", null);

            Display display = Display.FromRow(grid.Rows[0]);
            Assert.Equal(new[] { "A1", "Raum 1", "raum.xml", "t.xsl" }, new[] { display.LabelId, display.RaumName, display.Tobit, display.Template });
            // Empty calendar and template cells become "" rather than null.
            Assert.Equal("", Display.FromRow(grid.Rows[1]).Tobit);
            Assert.Equal("", Display.FromRow(grid.Rows[1]).Template);
            // A row without a room name yields null instead of a Display.
            Assert.Null(Display.FromRow(grid.Rows[2]));
        }
    }
}
