/*
 * Builds the XML task order that updates one room display with today's current and next
 * appointment. GetXml() asks Termin for live appointments from the archive at Tobit, turns them
 * into seven key/value fields through GetFelder and fills a fixed task-order template with the
 * escaped values. Termin logs on with the shared Konfiguration, loads all appointments of an
 * archive sorted by start, and picks the current and the next one. Each class loads its own static
 * Konfiguration from the registry when first used.
 */
namespace KalenderConnectorLibrary
{
    using DvApi32;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public class Display
    {
        /// <summary>
        /// Read from the registry once, on first use of the class; later registry changes are not
        /// seen unless this is set again. XmlSerializer skips static members, so it is not saved
        /// with the Displays list.
        /// </summary>
        public static Konfiguration Konfiguration
        {
            get; set;
        } = RegistryManager.GetKonfiguration();

        public string LabelId { get; set; }
        public string RaumName { get; set; }
        public string Template { get; set; }
        /// <summary>
        /// Archive path used by GetXml() to fetch live fields; FromRow stores an empty string when
        /// the cell is empty.
        /// </summary>
        public string Tobit { get; set; }
        public List<KeyValuePair<string, string>> Felder { get; set; } = new List<KeyValuePair<string, string>>();


        public Display()
        {

        }

        public Display(string labelId, string raumNamen, string template, List<KeyValuePair<string, string>> felder)
        {
            LabelId = labelId;
            RaumName = raumNamen;
            Template = template;
            Felder = felder;
        }

        

        public string GetXml()
        {
            // Every call reads the archive three times, once for the current appointment and twice
            // for the next one.
            return GetXml(GetFelder(Tobit));
        }
        /// <summary>
        /// The ampersand must be replaced first; done later, it would turn the '&amp;lt;' made from
        /// '&lt;' into '&amp;amp;lt;'. The result fits inside single- or double-quoted attributes.
        /// A null content throws on the first Replace.
        /// </summary>
        public static string EscapeXmlContent(string content)
        {
            //replace & with &amp;
            content = content.Replace("&", "&amp;");
            //replace single qoute with &apos;
            content = content.Replace("'", "&apos;");
            //replace double qoute with &quot;
            content = content.Replace("\"", "&quot;");
            //replace < with &lt;
            content = content.Replace("<", "&lt;");
            //replace > with &gt;
            content = content.Replace(">", "&gt;");
            return content;
        }
        public string GetXml(List<KeyValuePair<string, string>> felder)
        {
            string felderXml = "";
            foreach(KeyValuePair<string, string> kv in felder)
            {
                // Keys and values are escaped here, so felderXml goes into the template without
                // being escaped again.
                felderXml += string.Format("<field key='{0}' value='{1}'/>\n", EscapeXmlContent(kv.Key), EscapeXmlContent(kv.Value));
            }
            // {0} is used twice, in the title and in labelId; {1} to {3} take template, room name
            // and the field elements. Any other brace in this text would be read by string.Format
            // as a placeholder.
            string xml = @"<?xml version='1.0' encoding='UTF-8' standalone='yes'?>
                <TaskOrder title='Update des Schild {0}'>
                    <TemplateTask labelId='{0}' externalId='4711'
                    template='{1}'>
                        <room roomName='{2}'>
                            {3}       
                        </room>
                    </TemplateTask>
                </TaskOrder>";
            xml = string.Format(xml, EscapeXmlContent(LabelId), EscapeXmlContent(Template), EscapeXmlContent(RaumName), felderXml);
            return xml;
        }

        public static List<KeyValuePair<string, string>> GetFelder(string tobitPfad) 
        {
            Termin aktuellerTermin = Termin.GetAktuellenTermin(tobitPfad);
            Termin nächsterTermin = Termin.GetNächstenTermin(tobitPfad);
            return GetFelder(aktuellerTermin, nächsterTermin);
        }

        /// <summary>
        /// Always returns seven pairs in the order date, time1, purpose1, chair1, time2, purpose2,
        /// chair2, so every key the template uses is present. A missing appointment gives empty
        /// strings, except time1, which carries a configured message.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetFelder(Termin aktuell, Termin nächster) 
        {
            // An appointment is shown only if it starts on today's date; a next one starting
            // tomorrow is dropped and slot 2 stays empty.
            if (nächster != null)
            {
                if (nächster.Start.Date != DateTime.Now.Date)
                    nächster = null;
            }
            if (aktuell != null)
            {
                if (aktuell.Start.Date != DateTime.Now.Date)
                    aktuell = null;
            }

            List<KeyValuePair<string, string>> felder = new List<KeyValuePair<string, string>>();

            felder.Add(new KeyValuePair<string, string>("date", DateTime.Now.ToString("dd.MM.yyyy")));
            if (aktuell != null)
            {
                // Times print as e.g. '09:00:00 - 10:30:00'.
                felder.Add(new KeyValuePair<string, string>("time1", aktuell.Start.ToString("HH:mm:ss") + " - " + aktuell.Ende.ToString("HH:mm:ss")));
                felder.Add(new KeyValuePair<string, string>("purpose1", aktuell.Thema));
                felder.Add(new KeyValuePair<string, string>("chair1", aktuell.Von.ToString()));
            }
            else
            {
                // aktuell is already null here, so only nächster decides: none gives
                // LanguageTodayNoDate ('Heute kein Termin mehr!' by default), one later today
                // gives LanguageCurrentlyNoDate.
                if(aktuell == null && nächster == null)
                    felder.Add(new KeyValuePair<string, string>("time1", Konfiguration.LanguageTodayNoDate));
                else
                    felder.Add(new KeyValuePair<string, string>("time1", Konfiguration.LanguageCurrentlyNoDate));
                felder.Add(new KeyValuePair<string, string>("purpose1", ""));
                felder.Add(new KeyValuePair<string, string>("chair1", ""));
            }
            if (nächster != null)
            {
                felder.Add(new KeyValuePair<string, string>("time2", nächster.Start.ToString("HH:mm:ss") + " - " + nächster.Ende.ToString("HH:mm:ss")));
                felder.Add(new KeyValuePair<string, string>("purpose2", nächster.Thema));
                felder.Add(new KeyValuePair<string, string>("chair2", nächster.Von.ToString()));
            }
            else
            {
                felder.Add(new KeyValuePair<string, string>("time2", ""));
                felder.Add(new KeyValuePair<string, string>("purpose2", ""));
                felder.Add(new KeyValuePair<string, string>("chair2", ""));
            }
            

            return felder;
        }

        /// <summary>
        /// Returns null when LabelID or RoomName is empty. The named columns must exist, or the
        /// Cells indexer throws.
        /// </summary>
        public static Display FromRow(DataGridViewRow row)
        {
            if (row.Cells["LabelID"].Value == null || row.Cells["RoomName"].Value == null)
                return null;
            Display display = new Display();
            display.LabelId = row.Cells["LabelID"].Value.ToString();
            display.RaumName = row.Cells["RoomName"].Value.ToString();
            if (row.Cells["TobitPath"].Value != null)
            {
                display.Tobit = row.Cells["TobitPath"].Value.ToString();
            }
            else
            {
                display.Tobit = "";
            }
            if (row.Cells["Template"].Value != null)
            {
                display.Template = row.Cells["Template"].Value.ToString();
            }
            else
            {
                display.Template = "";
            }
            return display;
        }
    }

    public class Termin
    {
        public static Konfiguration Konfiguration
        {
            get; set;
        } = RegistryManager.GetKonfiguration();

        public DateTime Start { get; set; }
        public DateTime Ende { get; set; }
        public string Von { get; set; }
        public string Thema { get; set; }
        public List<string> Für { get; set; } = new List<string>();
        public string Id { get; set; }
        public Termin()
        {
        }

        public Termin(DateTime start, DateTime ende, string thema, string von, List<string> für)
        {
            Start = start;
            Ende = ende;
            Thema = thema;
            Von = von;
            Für = für;
        }

        /// <summary>
        /// Logs on with the configured server, user and decrypted password, then converts each
        /// appointment item of the archive; null entries and other item types are skipped. The list
        /// is sorted by Start, which both callers below rely on. An empty stored Password makes
        /// Decrypt throw before the logon.
        /// </summary>
        public static List<Termin> GetAlleTermine(string archivPfad)
        {
            List<Termin> termine = new List<Termin>();
            var tbd6 = new DavidAPIClass { LoginOptions = DvLoginOptions.dvLoginDoNotConfirmAllAddress };
            var account = tbd6.Logon(Konfiguration.TobitServer, Konfiguration.Username, KalenderConnectorLibrary.Konfiguration.Decrypt(Konfiguration.Password), "", "", "AUTH");
            var archive = account.GetArchive(archivPfad);
            var items = archive.AllItems;
            foreach (MessageItem item in items)
            {
                if (item == null)
                {
                    continue;
                }
                if (item.Type == DvItemTypes.dvTypeAppointment)
                {
                    CalendarItem appointment = (CalendarItem)archive.ItemFromID(item._ID, 34);
                    termine.Add(CalendarItemToTermin(appointment));
                }
            }
            return termine.OrderBy(x => x.Start).ToList();
        }

        public static Termin CalendarItemToTermin(CalendarItem item)
        {
            Termin termin = new Termin(item.StartTime, item.StopTime, item.Subject, item.From.DisplayName, new List<string>());
            foreach (Attendee at in item.Attendees)
            {
                termin.Für.Add(at.DisplayName);
            }
            termin.Id = item._ID.ToString();
            return termin;
        }

        /// <summary>
        /// Returns the first appointment, in start order, whose range includes now, both ends
        /// inclusive: at 10:00, one from 09:00 to 10:00 still counts. Null if none matches.
        /// </summary>
        public static Termin GetAktuellenTermin(string archivPfad)
        {
            List<Termin> termine = Termin.GetAlleTermine(archivPfad);
            foreach (Termin t in termine)
            {
                if (t.Start <= DateTime.Now && t.Ende >= DateTime.Now)
                {
                    return t;
                }
            }
            return null;
        }
        /// <summary>
        /// With a current appointment, returns the first other one in start order that starts no
        /// earlier and has not ended; e.g. current 09:00-11:00 and another 10:00-12:00 at 10:30
        /// returns the second although it is running. Otherwise returns the earliest one starting
        /// at or after now, or null.
        /// </summary>
        public static Termin GetNächstenTermin(string archivPfad)
        {
            List<Termin> termine = Termin.GetAlleTermine(archivPfad);
            Termin aktuellerTermin = Termin.GetAktuellenTermin(archivPfad);
            Termin ersterTermin = null;
            for (int i = 0; i < termine.Count; i++)
            {
                if (aktuellerTermin != null)
                {
                    if (termine[i].Start >= aktuellerTermin.Start && termine[i].Ende >= DateTime.Now)
                    {
                        if (termine[i].Id != aktuellerTermin.Id)
                        {
                            return termine[i];
                        }
                    }
                }
                else
                {
                    if (termine[i].Start >= DateTime.Now)
                    {
                        if (ersterTermin == null)
                        {
                            ersterTermin = termine[i];
                        }
                        else
                        {
                            if (termine[i].Start < ersterTermin.Start)
                                ersterTermin = termine[i];
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

            }
            return ersterTermin;
        }

    }
}
