/*
 * Records a sent email as an E-mail Sent history entry for a contact, linked to the contact's
 * company, its static groups and its opportunities. The constructor copies the message fields into
 * properties and immediately calls SaveEmailToHistory, so creating the object is what writes the
 * history. SaveEmailToHistory trims the subject, stamps the current time, gathers the related
 * records from the framework, optionally turns the attachment path into a supplemental-file
 * attachment, and then creates and updates the history.
 */
using System;
using System.Linq;
using Act.UI;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.Framework.Filters;
using System.Windows.Forms;
using Act.Shared.Collections;
using Act.Framework.ActQL;
using Act.Framework.SupplementalFiles;




namespace history_to_mail_controlPlugin
{
    class SaveToActHistory
    {
        string _name = "";
        public string name { set { _name = value; } get { return _name; } }

        string _mail = "";
        public string mail {  set{ _mail = value;} get { return _mail;} } 
        
        string _subject = "";
        public string subject { set { _subject = value; } get { return _subject; } }

        string _body = "";
        public string body { set { _body = value; } get { return _body; } }

        string _attachment = "";
        public string Attachment { set { _attachment = value; } get { return _attachment; } }

        /// <summary>
        /// Set to the local time when the history is written, and used as both its start and end
        /// time.
        /// </summary>
        DateTime _sentdate;
        public DateTime sentdateTime { set { _sentdate = value; } get { return _sentdate; } }


        public SaveToActHistory(Contact con, ActApplication _actapp, string name, string mail, string subject, string body, string Attachment)
        {
            this.name = name;
            this.subject = subject;
            this.mail = mail;
            this.body = body;
            this.Attachment = Attachment;
            SaveEmailToHistory(con, _actapp);
        }

        private void SaveEmailToHistory(Contact con, ActApplication _actapp)
        {

            // Trim strips these characters only from the ends, so "##Report-Q1" becomes
            // "Report-Q1" while characters inside the subject stay.
            char[] charstoRemove = { '~', '@', '#', '$', '%', '^', '&', '*', '<', '>', '/', '*', '-', '+', '=', '\\', '|' };
            Guid contactId = con.ID;
            subject = subject.Trim(charstoRemove);   //to clear the unsupported characters from subject, 
            // A subject of exactly 64 characters passes unchanged, while one of 65 or more is cut
            // to its first 63.
            if (subject.Length > 64)
            {
                subject = subject.Substring(0, 63);  //to clear the subject size less than 64 to store in the Actv historyy          
            }
            sentdateTime = System.DateTime.Now;

            ContactList contactList = _actapp.ActFramework.Contacts.GetContactsByID(null, new Guid[] { contactId });
            // contactId is reused to hold the company ID for the company lookup.
            contactId = con.CompanyID;
            CompanyList cl = _actapp.ActFramework.Companies.GetCompaniesByID(null, new Guid[] { contactId });
            // Only groups that hold the contact statically are linked.
            GroupList groupLst = _actapp.ActFramework.Groups.GetGroupsByStaticContact(con, null);
            var opportunityList = _actapp.ActFramework.Opportunities.GetOpportunitiesByContact(con.ID, null, null);
            HistoryType mailtype = null;
            History history = null;

            // A null or empty Attachment creates the history without an attachment. Any other
            // value is treated as a file path.
            if (Attachment == null || Attachment.Equals(""))
            {
                mailtype = _actapp.ActFramework.Histories.GetHistoryType("E-mail Sent");
                history = _actapp.ActFramework.Histories.CreateHistory(
                       contactList,
                       groupLst,
                       cl,
                       opportunityList,
                       Guid.Empty,
                       mailtype,
                       false,
                       sentdateTime,
                       sentdateTime,
                       subject,
                       body,
                       null,
                       _actapp.ActFramework.CurrentUser.ID,
                       _actapp.ActFramework.CurrentUser.ID);
            }
            else
            {
                SupplementalFileManager sfm = _actapp.ActFramework.SupplementalFileManager;
                // The file name is the text after the last backslash: C:\docs\report.pdf gives
                // report.pdf, and a path with no backslash is used whole.
                string[] pathParts = Attachment.Split(new string[] { "\\" }, StringSplitOptions.None);
                string fileName = pathParts[pathParts.Length - 1];
                Attachment attachmentInstance = sfm.CreateAttachment(AttachmentMate.Note, Attachment, fileName, false);
                mailtype = _actapp.ActFramework.Histories.GetHistoryType("E-mail Sent");
                history = _actapp.ActFramework.Histories.CreateHistory(
                       contactList,
                       groupLst,
                       cl,
                       opportunityList,
                       Guid.Empty,
                       mailtype,
                       false,
                       sentdateTime,
                       sentdateTime,
                       subject,
                       body,
                       attachmentInstance,
                       _actapp.ActFramework.CurrentUser.ID,
                       _actapp.ActFramework.CurrentUser.ID);
            }

            // Both branches leave history assigned, so Update runs on whichever record was
            // created.
            history.Update();

        }

    }

}
