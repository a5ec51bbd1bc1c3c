/*
 * Builds an HTML mail message from plain string arguments, writes it to a fixed .eml file in the
 * user's temp folder, and hands that file to the operating system to open. EmailSaveAndSend does
 * all of its work in the constructor, which calls emailSupport to assemble the MailMessage and
 * then the MailUtility.Save extension method. Save writes an X-Unsent header first and then drives
 * non-public System.Net.Mail members through reflection, so the message is serialized to a file
 * instead of being sent over SMTP. The attachments are disposed only after Save returns, because
 * the serializer reads the attachment file while writing.
 */
using System;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.IO;


namespace history_to_mail_controlPlugin
{
    public class EmailSaveAndSend
    {
        /// <summary>
        /// Constructing the object performs the whole save-and-open, so there is nothing to call
        /// afterward. cc and bcc must not be null. An empty string means no copy recipient, and any
        /// other value is parsed as one address.
        /// </summary>
        public EmailSaveAndSend(string FromMail, string email, string cc, string bcc, string subject, string body, string attachment)
        {
            try
            {

                emailSupport(FromMail, email, cc, bcc, subject, body, attachment);

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        private void emailSupport(string FromMail, string email, string cc, string bcc, string subject, string body, string attachment)
        {
            // email and FromMail are each parsed by MailAddress, which throws for empty or
            // malformed text, so a bad address stops the method before any file is written.
            MailAddress sendTo = new MailAddress(email);
            MailMessage mail = new MailMessage();
            mail.From = new MailAddress(FromMail);
            mail.To.Add(sendTo);
            if (!cc.Equals(""))
            {
                sendTo = new MailAddress(cc);
                mail.CC.Add(sendTo);
            }
            if (!bcc.Equals(""))
            {
                sendTo = new MailAddress(bcc);
                mail.Bcc.Add(sendTo);
            }
            mail.Subject = subject;
            mail.IsBodyHtml = true;
            mail.Body = "<span'>" + body + "</span>";
            // The attachment argument is required: it is treated as a file path and added
            // unconditionally.
            mail.Attachments.Add(new Attachment(attachment));

            // The file name is fixed, so each call overwrites the draft left by the previous one.
            string todraft = System.IO.Path.GetTempPath() + "temp.eml";
            MailUtility.Save(mail, todraft);
            // Disposing the attachments closes the attachment file, which stays open until then;
            // Mono's MailMessage.Dispose leaves attachments open, so they are disposed directly.
            mail.Attachments.Dispose();
            // Opens the .eml through its file association, so whichever program is registered for
            // that extension opens the draft. The method returns without waiting for it.
            System.Diagnostics.Process.Start(todraft);

        }
    }
    internal static class MailUtility
    {
        /// <summary>
        /// Extension method that serializes message into filename. FileMode.Create creates the file
        /// or truncates an existing one. With addUnsentHeader left true, the X-Unsent line is
        /// written before anything else, so it becomes the first header of the saved message.
        /// </summary>
        public static void Save(this System.Net.Mail.MailMessage message, string filename, bool addUnsentHeader = true)
        {
            using (var filestream = System.IO.File.Open(filename, System.IO.FileMode.Create))
            {
                if (addUnsentHeader)
                {
                    var binaryWriter = new System.IO.BinaryWriter(filestream);
                    //Add header to make sure it appears in Outlook unsent folder meaning user can open and edit it.

                    binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes("X-Unsent: 1" + Environment.NewLine));
                }

                // MailWriter is internal, so it is looked up by name in the assembly that holds
                // SmtpClient. This lookup and the later ones depend on those non-public members
                // being present in the loaded framework.
                var assembly = typeof(System.Net.Mail.SmtpClient).Assembly;
                var mailWriterType = assembly.GetType("System.Net.Mail.MailWriter");

                //// Get reflection info for MailWriter contructor
                var mailWriterConstructor = mailWriterType.GetConstructor(
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                        null,
                        new[] { typeof(System.IO.Stream) },
                        null);

                // Construct MailWriter object with our FileStream
                var mailWriter = mailWriterConstructor.Invoke(new object[] { filestream });

                // Get reflection info for Send() method on MailMessage
                var sendMethod = typeof(System.Net.Mail.MailMessage).GetMethod(
                        "Send",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

                // Call method passing in MailWriter
                sendMethod.Invoke(
                        message,
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                        null,
                        new object[] { mailWriter, true, true },
                        null);

                // Finally get reflection info for Close() method on our MailWriter
                var closeMethod = mailWriter.GetType().GetMethod(
                        "Close",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

                // Call close method
                closeMethod.Invoke(
                        mailWriter,
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                        null,
                        new object[] { },
                        null);
            }
        }

    }
}
