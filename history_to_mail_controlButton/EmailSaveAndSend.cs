/*
 * Turns mail details into an HTML message, saves it as an .eml file in the temp folder and hands
 * that file to the shell to open, and records a sent e-mail as an Act history item.
 * EmailSaveAndSend does all its work in its constructor through emailSupport, which serializes the
 * message with the MailUtility.Save extension. SaveToActHistory likewise saves during
 * construction, linking the history to the contact, its company, its static groups and its
 * opportunities. The two classes share no state.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net.Mail;
using Act.Framework.Contacts;
using Act.UI;
using System.IO;
using Act.Framework.Companies;
using Act.Shared.Collections;
using Act.Framework;
using Act.Framework.Filters;
using Act.Framework.Opportunities;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.SupplementalFiles;
using Act.Framework.Utilities;
using System.Net.Mime;
using System.Reflection;

namespace history_to_mail_controlButton
{
    public class EmailSaveAndSend
    {
        /// <summary>
        /// All work happens inside the constructor, so the instance holds nothing afterwards;
        /// exceptions from address parsing, file access or process start reach the caller.
        /// </summary>
        public EmailSaveAndSend(string FromMail, string email, string cc, string bcc, string subject, string body, string attachment)
        {
            try
            {
                emailSupport(FromMail, email, cc,bcc,subject, body, attachment);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Each address parameter holds one address, parsed by a single MailAddress constructor; cc
        /// and bcc must not be null and are skipped when empty, and attachment must name an
        /// existing file because an attachment is always added.
        /// </summary>
        private void emailSupport(string FromMail, string email, string cc, string bcc, string subject, string body, string attachment)
        {
            MailAddress to = new MailAddress(email);

            MailMessage message = new MailMessage();

            message.From = new MailAddress(FromMail);
            message.To.Add(to);

            if (!cc.Equals(""))
            {
                // The to variable is reused for the extra address.
                to = new MailAddress(cc);
                message.CC.Add(to);
            }


            if (!bcc.Equals(""))
            {
                to = new MailAddress(bcc);
                message.Bcc.Add(to);
            }


            // Specify the message content.
            message.Subject = subject;
            message.IsBodyHtml = true;

            message.Body = "<span'>"+body+ "</span>";
           
            message.Attachments.Add(new System.Net.Mail.Attachment(attachment));

            // The file name is the same on every call, so each message overwrites the previous
            // one.
            string fileName = System.IO.Path.GetTempPath() + "temp.eml";
            message.Save(fileName, true);
            // Disposing the attachments closes the attachment file, which stays open until then;
            // Mono's MailMessage.Dispose leaves attachments open, so they are disposed directly.
            message.Attachments.Dispose();

            // Given a file path, Process.Start opens it with the application registered for .eml
            // files, and this method returns without waiting.
            System.Diagnostics.Process.Start(fileName);

        }

    }

    static class MailUtility
    {
        /// <summary>
        /// Writes the message in MIME form to filename, which is created or truncated, optionally
        /// preceded by an X-Unsent: 1 line so mail clients that honor it open the file as an unsent
        /// draft.
        /// </summary>
        public static void Save(this MailMessage message, string filename, bool addUnsentHeader = true)
        {
            var assembly = typeof(SmtpClient).Assembly;
            var mailWriterType = assembly.GetType("System.Net.Mail.MailWriter");

            using (var fileStream = System.IO.File.Open(filename, System.IO.FileMode.Create))
            {
                if (addUnsentHeader)
                {
                    // BinaryWriter passes byte arrays straight to fileStream, so the header lands
                    // before the message content.
                    var binaryWriter = new System.IO.BinaryWriter(fileStream);
                    binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes("X-Unsent: 1" + Environment.NewLine));
                }
                // Mono's System.dll has no MailWriter: there SmtpClient writes the message into a
                // fresh pickup folder, and its one file is copied in after the header.
                if (mailWriterType == null)
                {
                    string pickup = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    Directory.CreateDirectory(pickup);
                    using (var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pickup })
                        smtp.Send(message);
                    // The pickup folder is new and empty, so its first file is the one SmtpClient
                    // just wrote.
                    byte[] mime = File.ReadAllBytes(Directory.GetFiles(pickup)[0]);
                    fileStream.Write(mime, 0, mime.Length);
                    Directory.Delete(pickup, true);
                    return;
                }
                var mailWriter = mailWriterType.GetConstructor(
                        BindingFlags.Instance | BindingFlags.NonPublic,
                        null, new[] { typeof(System.IO.Stream) }, null)
                    .Invoke(new object[] { fileStream });
                // The runtime's non-public MailMessage.Send is found by name and called with the
                // writer and two boolean flags; if that internal signature differs, reflection
                // throws.
                typeof(System.Net.Mail.MailMessage).GetMethod("Send",
                    BindingFlags.Instance | BindingFlags.NonPublic
                    ).Invoke(message, BindingFlags.Instance | BindingFlags.NonPublic,
                    null, new[] { mailWriter, true, true }, null);
                // Close runs while fileStream is still open so the writer can finish its output
                // before the using block disposes the stream.
                mailWriter.GetType().GetMethod("Close", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mailWriter, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { }, null);
            }
        }
    }

    class SaveToActHistory
    {
        public string name { get; set; }
        public string mail { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
        public string Attachment { get; set; }
        public DateTime sentdateTime { get; set; }

        public SaveToActHistory(Contact con,ActApplication _actapp,string name, string mail, string subject, string body, string Attachment)
        {
            this.name = name;
            this.subject = subject;
            this.mail = mail;
            this.body = body;
            this.Attachment = Attachment;

            SaveEmailToHistory(con,_actapp);
        }

        private void SaveEmailToHistory(Contact con,ActApplication _actapp)
        {
            // Trim removes these characters only from the start and end; for example "##Quote:
            // 12##" becomes "Quote: 12".
            char[] anyOf ={'~', '@', '#', '$', '%', '^', '&', '*', '<', '>', '/', '*', '-', '+', '=','\\', '|'};

            subject = subject.Trim(anyOf);
            // A subject over 64 characters is cut to its first 63; one of exactly 64 is kept
            // whole.
            if (subject.Length > 64)
            {
                subject = subject.Substring(0, 63);
            }


            // The same moment is used as both the start and end time of the history.
            sentdateTime = DateTime.Now;

            Guid contactID = con.ID;
        
            ContactList contactList = _actapp.ActFramework.Contacts.GetContactsByID(null, contactID);

            // contactID is reused here to hold the company ID.
            contactID = con.CompanyID;
            CompanyList companyList = _actapp.ActFramework.Companies.GetCompaniesByID(null, contactID);

            GroupList groupList = _actapp.ActFramework.Groups.GetGroupsByStaticContact(con, null);
            OpportunityList opportunityList = _actapp.ActFramework.Opportunities.GetOpportunitiesByContact(con.ID, null,null);
            HistoryType type = null;
            History his = null;
            if ((Attachment == null) || Attachment.Equals(""))
            {
                type = _actapp.ActFramework.Histories.GetHistoryType("E-mail Sent");
                his = _actapp.ActFramework.Histories.CreateHistory(contactList, groupList, companyList,
                    opportunityList, Guid.Empty, type, false, sentdateTime, sentdateTime, subject, body, null, _actapp.ActFramework.CurrentUser.ID, _actapp.ActFramework.CurrentUser.ID);
            }
            else
            {
                SupplementalFileManager sfm = _actapp.ActFramework.SupplementalFileManager;
                // The file name is the text after the last backslash, so "C:\docs\quote.pdf" gives
                // "quote.pdf".
                string[] pathParts = Attachment.Split(new string[] { "\\" }, StringSplitOptions.None);
                string filename = pathParts[pathParts.Length - 1];
                Act.Framework.SupplementalFiles.Attachment att = sfm.CreateAttachment(AttachmentMate.History, Attachment, filename, false);
                
                type = _actapp.ActFramework.Histories.GetHistoryType("E-mail Sent");
                his = _actapp.ActFramework.Histories.CreateHistory(contactList, groupList, companyList,
                    opportunityList, Guid.Empty, type, false, sentdateTime, sentdateTime, subject, body, att, _actapp.ActFramework.CurrentUser.ID, _actapp.ActFramework.CurrentUser.ID);
           }
            // Update saves the history created in either branch.
            his.Update();


        }

    }
}
