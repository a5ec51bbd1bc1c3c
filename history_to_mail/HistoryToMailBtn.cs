/*
 * Adds an Act button captioned "Send Q Mail" that, when clicked, opens a MailForm for the
 * application's current contact with the recipient box already filled with that contact's valid
 * email address.
 */
using System;
using System.Windows.Forms;

using Act.Shared.ComponentModel;

using Act.UI;
using Act.UI.Controls;
using Act.UI.Dialogs;
using Act.Framework.Contacts;
using history_to_mail_controlButton;

namespace history_to_mail
{
     [CustomControlAttribute(true)]
    public class HistoryToMailBtn:Button
    {
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // The caption is set after the base creation step, once the control has been created.
            this.Text = "Send Q Mail";
        }

        protected override void OnClick(EventArgs e)
        {
            Contact selectedContact = ActApplication.Instance.ApplicationState.CurrentContact;
            // MailForm is given the contact and the application; the To field is then filled from
            // the contact before the form is shown.
            MailForm form = new MailForm(selectedContact, ActApplication.Instance);
            form.textBox_toAddr.Text = selectedContact.ValidEmailAddress;
            form.Show();
        }
    }
}
