// Stand-in für die Tobit David API (COM-Bibliothek DvApi32) und ihren Server.
// Der Tobit Server ist hier ein Ordner dieses Rechners, ein Archiv eine XML-Datei darin:
//   <Archive>
//     <Item Id="1" Type="Appointment" Start="2026-12-14T09:00" Stop="2026-12-14T10:00"
//           Subject="Besprechung" From="Max Mustermann">
//       <Attendee>Erika Musterfrau</Attendee>
//     </Item>
//     <Item Id="2" Type="Mail" />
//   </Archive>
// Type ist der Name eines DvItemTypes ohne "dvType".
namespace DvApi32
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    public enum DvLoginOptions
    {
        dvLoginDoNotConfirmAllAddress = 1,
    }

    public enum DvItemTypes
    {
        dvTypeMail,
        dvTypeAppointment,
    }

    public class DavidAPIClass
    {
        public DvLoginOptions LoginOptions { get; set; }

        /// <summary>
        /// Meldet am Server an; der Server ist ein Ordner, der bestehen muss.
        /// </summary>
        public Account Logon(string server, string benutzer, string passwort, string p1, string p2, string optionen)
        {
            // Only the server folder's existence is checked; the user name, password, p1, p2 and
            // optionen arguments are ignored, so any credentials succeed here, whereas a real
            // logon to a Tobit server authenticates the user with the password.
            if (!Directory.Exists(server))
                throw new IOException($"Anmeldung an Tobit Server \"{server}\" fehlgeschlagen: der Server wurde nicht gefunden.");
            return new Account(server);
        }
    }

    public class Account
    {
        private readonly string server;

        internal Account(string server)
        {
            this.server = server;
        }

        public Archive GetArchive(string pfad)
        {
            return new Archive(XDocument.Load(Path.Combine(server, pfad.Replace('\\', Path.DirectorySeparatorChar))));
        }
    }

    public class Archive
    {
        private readonly List<MessageItem> items;

        internal Archive(XDocument dokument)
        {
            items = dokument.Root.Elements("Item").Select(MessageItem.Lesen).ToList();
        }

        public IEnumerable<MessageItem> AllItems => items;

        public object ItemFromID(object id, int art)
        {
            return items.First(i => i._ID.Equals(id));
        }
    }

    public class MessageItem
    {
        public DvItemTypes Type { get; set; }
        public string _ID { get; set; }

        internal static MessageItem Lesen(XElement element)
        {
            DvItemTypes type = (DvItemTypes)Enum.Parse(typeof(DvItemTypes), "dvType" + (string)element.Attribute("Type"));
            MessageItem item = type == DvItemTypes.dvTypeAppointment
                ? new CalendarItem
                {
                    StartTime = DateTime.Parse((string)element.Attribute("Start"), CultureInfo.InvariantCulture),
                    StopTime = DateTime.Parse((string)element.Attribute("Stop"), CultureInfo.InvariantCulture),
                    Subject = (string)element.Attribute("Subject") ?? "",
                    From = new Attendee { DisplayName = (string)element.Attribute("From") ?? "" },
                    Attendees = element.Elements("Attendee").Select(a => new Attendee { DisplayName = a.Value }).ToList(),
                }
                : new MessageItem();
            item.Type = type;
            item._ID = (string)element.Attribute("Id");
            return item;
        }
    }

    public class CalendarItem : MessageItem
    {
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }
        public string Subject { get; set; }
        public Attendee From { get; set; }
        public List<Attendee> Attendees { get; set; }
    }

    public class Attendee
    {
        public string DisplayName { get; set; }
    }
}
