/*
 * Checks the mail add-on against the in-memory host. Tests put contacts into a fresh
 * ActApplication and then work the layout button, the plug-in's menu command, the mail form, or
 * the draft and history classes directly. They check the form's boxes, the menu items, the stored
 * histories or the draft file. Every draft test reads the same file path, so a test either deletes
 * it first or relies on its own call having rewritten it. Each test closes the forms it opens,
 * because the newest open MailForm is taken as the one under test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.UI;
using Act.UI.Core;
using history_to_mail;
using history_to_mail_controlButton;
using history_to_mail_controlPlugin;
using Xunit;

// The host application is a single static instance and the forms share one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HistoryToMail.Tests
{
    public class JobTests
    {
        /// <summary>
        /// This is the URN of the Write menu that the host puts on the Connected Menus bar; the
        /// plug-in test looks up its sub-items under it.
        /// </summary>
        const string WriteMenu = "act-ui://com.act/application/menu/write";

        /// <summary>
        /// This is the fixed path where the draft is found. GetTempPath ends in a directory
        /// separator, so plain concatenation gives a valid path.
        /// </summary>
        static readonly string Draft = Path.GetTempPath() + "temp.eml";

        /// <summary>
        /// xUnit builds a new JobTests for each test, so each test gets its own ActApplication.
        /// That constructor also makes it the static ActApplication.Instance that the code under
        /// test can reach.
        /// </summary>
        readonly ActApplication app = new ActApplication();

        /// <summary>A contact with a company, a static group and an opportunity of its own.</summary>
        Contact AddContact(string name, string email)
        {
            Company company = new Company { Name = name + " Ltd" };
            Contact contact = new Contact { FullName = name, ValidEmailAddress = email, CompanyID = company.ID };
            Group group = new Group { Name = name + " group" };
            group.StaticContacts.Add(contact);
            Opportunity opportunity = new Opportunity { Name = name + " order" };
            opportunity.Contacts.Add(contact);
            app.ActFramework.Companies.Records.Add(company);
            app.ActFramework.Contacts.Records.Add(contact);
            app.ActFramework.Groups.Records.Add(group);
            app.ActFramework.Opportunities.Records.Add(opportunity);
            return contact;
        }

        /// <summary>
        /// Each call uses a new GUID-named folder, so several tests can create "quote.txt" without
        /// clashing, and the file keeps the exact name the display-name checks expect.
        /// </summary>
        static string TempFile(string name, string content)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The unsent header must come first, followed by a line break. The other parts are matched
        /// only as substrings, in any order.
        /// </summary>
        static void AssertDraftHolds(params string[] parts)
        {
            string draft = File.ReadAllText(Draft);
            Assert.StartsWith("X-Unsent: 1" + Environment.NewLine, draft);
            foreach (string part in parts)
                Assert.Contains(part, draft);
        }

        /// <summary>
        /// OpenForms lists forms in the order they were opened, so Last gives the MailForm that the
        /// click or command just opened, provided earlier tests closed theirs.
        /// </summary>
        static MailForm OpenedMailForm()
        {
            return Application.OpenForms.OfType<MailForm>().Last();
        }

        static void Fill(Form form, string box, string text)
        {
            // Single throws when the name matches no control or more than one, so each box name
            // must be unique on the form.
            form.Controls.Find(box, true).Single().Text = text;
        }

        /// <summary>Clicks Send and closes the message box that it brings up, if any, so that the
        /// test does not wait on it; says whether one came up.</summary>
        static bool SendClosingMessageBox(MailForm form)
        {
            bool shown = false;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The list is copied first because closing a form changes OpenForms during the
                    // loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        shown = true;
                        box.Close();
                    }
                };
                timer.Start();
                ((Button)form.Controls.Find("button_send", true).Single()).PerformClick();
            }
            return shown;
        }

        [Fact]
        public void LayoutButtonOpensFormForContactCurrentAtClick()
        {
            // The contact set here is replaced before the click. The To box must then hold Tom's
            // address, which shows that the button reads the current contact at click time, not
            // when it is created.
            app.ApplicationState.CurrentContact = AddContact("Anna Berg", "anna@example.com");
            HistoryToMailBtn button = new HistoryToMailBtn();
            using (Form layout = new Form())
            {
                layout.Controls.Add(button);
                layout.Show();
                Assert.Equal("Send Q Mail", button.Text);

                app.ApplicationState.CurrentContact = AddContact("Tom Reed", "tom@example.org");
                button.PerformClick();
                MailForm form = OpenedMailForm();
                Assert.Equal("tom@example.org", form.textBox_toAddr.Text);
                form.Close();
            }
        }

        [Fact]
        public void PluginMenuItemStandsFromLogonToLogoffAndOpensForm()
        {
            app.ApplicationState.CurrentContact = AddContact("Anna Berg", "anna@example.com");
            new HistoryToMailPlugin().OnLoad(app);
            // Logging on twice must still leave a single item under Write; Assert.Single below
            // fails on a duplicate.
            app.Logon();
            app.Logon();
            CommandBarControl write = app.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[WriteMenu];
            CommandBarControl item = Assert.Single(write.SubItems);
            Assert.Equal("Send DalnoRel", item.Text);

            app.RunCommand(item.Urn);
            MailForm form = OpenedMailForm();
            Assert.Equal("anna@example.com", form.textBox_toAddr.Text);
            form.Close();

            // After logoff the item must be gone from the menu and its command revoked, so the
            // host's dictionary lookup in RunCommand throws.
            app.Logoff();
            Assert.Empty(write.SubItems);
            Assert.Throws<KeyNotFoundException>(() => app.RunCommand(item.Urn));
        }

        [Fact]
        public void HistoryIsStoredForContactWithItsLinks()
        {
            Contact contact = AddContact("Anna Berg", "anna@example.com");
            AddContact("Tom Reed", "tom@example.org");
            DateTime before = DateTime.Now;

            // The subject "#~Your quote: 5% off*-" must come back as "Your quote: 5% off": "#~" is
            // dropped from the front and "*-" from the end. An empty attachment path must give a
            // null Attachment.
            new history_to_mail_controlButton.SaveToActHistory(contact, app, "Anna Berg", "anna@example.com", "#~Your quote: 5% off*-", "Body text", "");

            History history = Assert.Single(app.ActFramework.Histories.Records);
            Assert.Equal("E-mail Sent", history.Type.Name);
            Assert.Same(contact, Assert.Single(history.Contacts));
            Assert.Equal("Anna Berg Ltd", Assert.Single(history.Companies).Name);
            Assert.Equal("Anna Berg group", Assert.Single(history.Groups).Name);
            Assert.Equal("Anna Berg order", Assert.Single(history.Opportunities).Name);
            Assert.Equal("Your quote: 5% off", history.Regarding);
            Assert.Equal("Body text", history.Details);
            Assert.Null(history.Attachment);
            Assert.Equal(app.ActFramework.CurrentUser.ID, history.CreatorID);
            // StartTime must fall between the moment before the call and the moment after it.
            Assert.InRange(history.StartTime, before, DateTime.Now);
        }

        [Fact]
        public void HistorySubjectLongerThan64IsCutTo63()
        {
            Contact contact = AddContact("Anna Berg", "anna@example.com");
            string subject64 = new string('a', 64);

            new history_to_mail_controlButton.SaveToActHistory(contact, app, "Anna Berg", "anna@example.com", subject64, "", "");
            new history_to_mail_controlButton.SaveToActHistory(contact, app, "Anna Berg", "anna@example.com", subject64 + "b", "", "");

            // A 64-character subject is kept whole. A 65-character one comes back as 63
            // characters, not 64, with the final "b" dropped along with one "a".
            Assert.Equal(new[] { subject64, new string('a', 63) }, app.ActFramework.Histories.Records.Select(h => h.Regarding));
        }

        [Fact]
        public void HistoryAttachmentIsCopiedInUnderNameAfterLastBackslash()
        {
            Contact contact = AddContact("Anna Berg", "anna@example.com");
            // On Linux a backslash is part of the file name, so this real file is "docs\quote.txt".
            string path = TempFile("docs\\quote.txt", "quote content");

            new history_to_mail_controlButton.SaveToActHistory(contact, app, "Anna Berg", "anna@example.com", "Quote", "", path);

            History history = Assert.Single(app.ActFramework.Histories.Records);
            // The display name is the text after the last backslash. FileName must differ from the
            // source path, because the host stores its own copy with the same content.
            Assert.Equal("quote.txt", history.Attachment.DisplayName);
            Assert.NotEqual(path, history.Attachment.FileName);
            Assert.Equal("quote content", File.ReadAllText(history.Attachment.FileName));
        }

        [Fact]
        public void SendWithEmptyToShowsMessageAndStoresNoHistory()
        {
            Contact contact = AddContact("Anna Berg", "anna@example.com");
            MailForm form = new MailForm(contact, app);
            form.Show();
            Fill(form, "textBox_fromAddr", "me@example.com");
            Fill(form, "textBox_subject", "Hello");

            // With To left empty and no attachment, a message box must appear. No history may be
            // stored, and the form must stay open because Close is never reached.
            Assert.True(SendClosingMessageBox(form));
            Assert.Empty(app.ActFramework.Histories.Records);
            Assert.True(form.Visible);
            form.Close();
        }
    
        [Fact]
        public void DraftHoldsMessageWithUnsentHeaderFirst()
        {
            string attachment = TempFile("quote.txt", "quote content");

            // Mono 6.8 cannot shell-open a file that is not a program: the draft is written, then
            // opening it fails.
            Assert.Throws<Win32Exception>(() => new history_to_mail_controlButton.EmailSaveAndSend(
                "me@example.com", "anna@example.com", "boss@example.com", "bcc@example.com", "Your quote", "Dear Anna", attachment));

            // The body must appear inside a span, exactly as written here. The attachment must be
            // named by its file name and carry its UTF-8 content in base64.
            AssertDraftHolds("From: me@example.com", "To: anna@example.com", "Cc: boss@example.com", "Subject: Your quote",
                "<span'>Dear Anna</span>", "filename=quote.txt", Convert.ToBase64String(Encoding.UTF8.GetBytes("quote content")));
        }

        [Fact]
        public void DraftLeavesOutEmptyCcAndBcc()
        {
            Assert.Throws<Win32Exception>(() => new history_to_mail_controlButton.EmailSaveAndSend(
                "me@example.com", "anna@example.com", "", "", "Your quote", "Dear Anna", TempFile("quote.txt", "")));

            string draft = File.ReadAllText(Draft);
            Assert.DoesNotContain("Cc:", draft);
            Assert.DoesNotContain("Bcc:", draft);
        }

        [Fact]
        public void DraftWithoutAttachmentThrowsBeforeAnyFileIsWritten()
        {
            // Deleting the draft first means the final check proves that this call wrote nothing.
            File.Delete(Draft);

            Assert.Throws<ArgumentException>(() => new history_to_mail_controlButton.EmailSaveAndSend(
                "me@example.com", "anna@example.com", "", "", "Your quote", "Dear Anna", ""));

            Assert.False(File.Exists(Draft));
        }

        [Fact]
        public void SendWritesDraftFromFormBoxes()
        {
            MailForm form = new MailForm(AddContact("Anna Berg", "anna@example.com"), app);
            form.Show();
            form.textBox_toAddr.Text = "anna@example.com";
            Fill(form, "textBox_fromAddr", "me@example.com");
            Fill(form, "textBox_cc", "boss@example.com");
            Fill(form, "textBox_subject", "Your quote");
            Fill(form, "textBox_body", "Dear Anna");
            Fill(form, "textBox_attachment", TempFile("quote.txt", "quote content"));
            // Deleting the draft here ensures that the assertions below read the draft this Send
            // wrote.
            File.Delete(Draft);

            // The message box shows the failure to open the draft under Mono 6.8 (see above).
            Assert.True(SendClosingMessageBox(form));

            AssertDraftHolds("From: me@example.com", "To: anna@example.com", "Cc: boss@example.com",
                "Subject: Your quote", "<span'>Dear Anna</span>", "filename=quote.txt");
            // The failed send leaves the form open, so the test must close it itself.
            form.Close();
        }
    }
}
