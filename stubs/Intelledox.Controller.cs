// Stand-in for the host form platform's services (Intelledox.Controller, Intelledox.Common). The
// host program is not rebuilt here: licences are always refused, settings and users live in
// memory, documents are written to a folder and mail goes to a pickup folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Intelledox.Controller
{
    public static class LicenseController
    {
        /// <summary>
        /// The licence server is not part of this stand-in, so no module is ever licensed.
        /// </summary>
        public static bool HasModule(Guid businessUnitGuid, string moduleKey)
        {
            return false;
        }
    }

    public class ConnectorSettingsElementType
    {
        public string ElementValue { get; set; }
    }

    /// <summary>
    /// A business unit's saved global settings, by settings type and then by setting id.
    /// </summary>
    public static class ConnectorSettingsElementTypeController
    {
        private static readonly ConcurrentDictionary<string, Dictionary<Guid, ConnectorSettingsElementType>> _saved =
            new ConcurrentDictionary<string, Dictionary<Guid, ConnectorSettingsElementType>>();

        public static void SaveConnectorSettingsElementTypes(Guid businessUnitGuid, Guid settingsType, Dictionary<Guid, string> values)
        {
            var settings = new Dictionary<Guid, ConnectorSettingsElementType>();
            foreach (var value in values) settings.Add(value.Key, new ConnectorSettingsElementType { ElementValue = value.Value });
            _saved[businessUnitGuid + "/" + settingsType] = settings;
        }

        public static Dictionary<Guid, ConnectorSettingsElementType> GetConnectorSettingsElementTypes(Guid businessUnitGuid, Guid settingsType)
        {
            return _saved[businessUnitGuid + "/" + settingsType];
        }
    }

    public class User
    {
        public Guid UserGuid { get; set; }
        public string Username { get; set; }
    }

    public static class UserController
    {
        private static readonly ConcurrentDictionary<Guid, User> _users = new ConcurrentDictionary<Guid, User>();

        public static void AddUser(User user)
        {
            _users[user.UserGuid] = user;
        }

        /// <summary>
        /// Null for a user the host does not know.
        /// </summary>
        public static User GetUser(Guid userGuid)
        {
            User user;
            _users.TryGetValue(userGuid, out user);
            return user;
        }
    }

    public static class DocumentController
    {
        /// <summary>
        /// Where the host keeps job documents: one folder a job.
        /// </summary>
        public static string DocumentFolder = Path.Combine(Path.GetTempPath(), "documents");

        /// <summary>
        /// Writes the document into the job's folder, named by its display name and extension. The
        /// stream is read from its position and left open.
        /// </summary>
        public static async Task InsertAsync(Guid documentGuid, string extension, Guid jobGuid, Guid userGuid, string displayName,
            DateTime dateCreated, Stream content, Guid actionGuid, bool hidden, string description, bool encrypted, bool final)
        {
            var jobFolder = Directory.CreateDirectory(Path.Combine(DocumentFolder, jobGuid.ToString()));
            using (var file = File.Create(Path.Combine(jobFolder.FullName, displayName + extension)))
            {
                await content.CopyToAsync(file);
            }
        }
    }

    public static class EmailHelper
    {
        /// <summary>
        /// Mail is delivered into this folder as .eml files instead of to a mail server.
        /// </summary>
        public static string PickupFolder = Path.Combine(Path.GetTempPath(), "mail");
        /// <summary>
        /// The sender when the caller gives none.
        /// </summary>
        public static string DefaultFrom = "forms@localhost";

        public static void SendEmail(string emailTemplate, Guid emailGuid, string subject, string[] to, string[] cc, string[] bcc,
            string from, string fromName, string body, string replyTo, string[] headers, List<Attachment> attachments,
            Guid businessUnitGuid, Guid projectGuid)
        {
            using (var message = new MailMessage())
            {
                message.From = new MailAddress(string.IsNullOrWhiteSpace(from) ? DefaultFrom : from, fromName);
                foreach (var address in to) message.To.Add(address);
                foreach (var address in cc ?? new string[0]) message.CC.Add(address);
                foreach (var address in bcc ?? new string[0]) message.Bcc.Add(address);
                if (!string.IsNullOrWhiteSpace(replyTo)) message.ReplyToList.Add(replyTo);
                message.Subject = subject;
                message.Body = body;
                foreach (var attachment in attachments ?? new List<Attachment>()) message.Attachments.Add(attachment);

                Directory.CreateDirectory(PickupFolder);
                var client = new SmtpClient
                {
                    DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory,
                    PickupDirectoryLocation = Path.GetFullPath(PickupFolder)
                };
                client.Send(message);
            }
        }
    }
}

namespace Intelledox.Common
{
    public static class HtmlParsing
    {
        private static readonly Ganss.Xss.HtmlSanitizer _sanitizer = new Ganss.Xss.HtmlSanitizer();

        public static string Sanitize(string html)
        {
            return _sanitizer.Sanitize(html);
        }
    }
}
