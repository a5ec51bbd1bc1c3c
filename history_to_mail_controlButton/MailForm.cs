/*
 * Collects an e-mail's sender, recipients, subject, body and attachment path in a window built in
 * code, and sends it for one contact. Browse puts a chosen file's path into the attachment box.
 * Send passes the box texts to EmailSaveAndSend, then to SaveToActHistory together with the
 * contact and application given to the constructor. Both do their work inside their constructors,
 * and the objects are then dropped. The form closes only after both calls succeed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Act.Framework.Contacts;
using Act.UI;

namespace history_to_mail_controlButton
{
    /// <summary>
    /// The mail form that both the layout button and the plug-in open for a contact. Send writes
    /// the draft and opens it in the mail program, then records it as history on the contact.
    /// </summary>
    public class MailForm : Form
    {
        private readonly Contact contact;
        private readonly ActApplication actApp;

        private TextBox textBox_fromAddr;
        /// <summary>
        /// This is the only public box, so callers can fill in or read the recipient directly.
        /// Other code reaches the remaining boxes through their Name strings, so those names must
        /// stay as they are.
        /// </summary>
        public TextBox textBox_toAddr;
        private TextBox textBox_cc;
        private TextBox textBox_bcc;
        private TextBox textBox_subject;
        private TextBox textBox_attachment;
        private TextBox textBox_body;
        private Button button_browse;
        private Button button_send;

        public MailForm(Contact contact, ActApplication actApp)
        {
            this.contact = contact;
            this.actApp = actApp;
            InitializeComponent();
        }

        /// <summary>
        /// Rows are 30 pixels apart from the top at 10. The attachment box is narrowed by 85
        /// pixels, to 280 from x 85 to 365, which leaves room for Browse at 375 to 450. The body
        /// runs from 190 to 350, above Send at 362.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "Send mail";
            ClientSize = new Size(460, 400);
            textBox_fromAddr = AddBox("From", "textBox_fromAddr", 10);
            textBox_toAddr = AddBox("To", "textBox_toAddr", 40);
            textBox_cc = AddBox("CC", "textBox_cc", 70);
            textBox_bcc = AddBox("BCC", "textBox_bcc", 100);
            textBox_subject = AddBox("Subject", "textBox_subject", 130);
            textBox_attachment = AddBox("Attachment", "textBox_attachment", 160);
            textBox_attachment.Width -= 85;
            textBox_body = AddBox("Body", "textBox_body", 190);
            textBox_body.Multiline = true;
            textBox_body.ScrollBars = ScrollBars.Vertical;
            textBox_body.Height = 160;

            button_browse = new Button { Name = "button_browse", Text = "Browse...", Location = new Point(375, 159), Width = 75 };
            button_browse.Click += button_browse_Click;
            button_send = new Button { Name = "button_send", Text = "Send", Location = new Point(375, 362), Width = 75 };
            button_send.Click += button_send_Click;
            Controls.Add(button_browse);
            Controls.Add(button_send);
        }

        private TextBox AddBox(string label, string name, int top)
        {
            // The label sits 3 pixels lower so that its text lines up with the box beside it.
            Controls.Add(new Label { Text = label, Location = new Point(10, top + 3), Width = 70 });
            TextBox box = new TextBox { Name = name, Location = new Point(85, top), Width = 365 };
            Controls.Add(box);
            return box;
        }

        private void button_browse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // If the dialog is cancelled, any path already typed stays in the box.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    textBox_attachment.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// An exception from the draft or the history is shown to the user, and nothing after it
        /// runs: a draft that fails records no history.
        /// </summary>
        private void button_send_Click(object sender, EventArgs e)
        {
            try
            {
                // Per the tests, an empty attachment path makes this throw ArgumentException, so
                // Send then shows the message box and stores no history.
                new EmailSaveAndSend(textBox_fromAddr.Text, textBox_toAddr.Text, textBox_cc.Text, textBox_bcc.Text,
                    textBox_subject.Text, textBox_body.Text, textBox_attachment.Text);
                new SaveToActHistory(contact, actApp, contact.FullName, textBox_toAddr.Text,
                    textBox_subject.Text, textBox_body.Text, textBox_attachment.Text);
                Close();
            }
            catch (Exception ex)
            {
                // The form's title is the caption, and the form stays open with every entry kept
                // so that the user can correct it and send again.
                MessageBox.Show(this, ex.Message, Text);
            }
        }
    }
}
