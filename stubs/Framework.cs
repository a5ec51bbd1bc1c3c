// Stand-in for the CRM host's SDK (Act.Framework): a small in-memory model holding only the
// members that the add-on calls and that the stand-in host needs to create its data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;

namespace Act.Framework
{
    public class ActFramework
    {
        public ContactManager Contacts { get; } = new ContactManager();
        public CompanyManager Companies { get; } = new CompanyManager();
        public GroupManager Groups { get; } = new GroupManager();
        public OpportunityManager Opportunities { get; } = new OpportunityManager();
        public HistoryManager Histories { get; } = new HistoryManager();
        public SupplementalFileManager SupplementalFileManager { get; } = new SupplementalFileManager();
        public User CurrentUser { get; } = new User();
    }

    public class User
    {
        public Guid ID { get; } = Guid.NewGuid();
    }

    /// <summary>A stored record with a name: a company, a group or an opportunity.</summary>
    public class Record
    {
        public Guid ID { get; } = Guid.NewGuid();
        public string Name { get; set; }
    }
}

namespace Act.Framework.Contacts
{
    public class Contact
    {
        public Guid ID { get; } = Guid.NewGuid();
        public Guid CompanyID { get; set; }
        public string FullName { get; set; }
        public string ValidEmailAddress { get; set; }
    }

    public class ContactList : List<Contact>
    {
        public ContactList(IEnumerable<Contact> found) : base(found) { }
    }

    public class ContactManager
    {
        public List<Contact> Records { get; } = new List<Contact>();

        public ContactList GetContactsByID(object sortCriteria, params Guid[] ids)
        {
            return new ContactList(Records.Where(c => ids.Contains(c.ID)));
        }
    }
}

namespace Act.Framework.Companies
{
    public class Company : Record { }

    public class CompanyList : List<Company>
    {
        public CompanyList(IEnumerable<Company> found) : base(found) { }
    }

    public class CompanyManager
    {
        public List<Company> Records { get; } = new List<Company>();

        public CompanyList GetCompaniesByID(object sortCriteria, params Guid[] ids)
        {
            return new CompanyList(Records.Where(c => ids.Contains(c.ID)));
        }
    }
}

namespace Act.Framework.Groups
{
    public class Group : Record
    {
        public List<Contact> StaticContacts { get; } = new List<Contact>();
    }

    public class GroupList : List<Group>
    {
        public GroupList(IEnumerable<Group> found) : base(found) { }
    }

    public class GroupManager
    {
        public List<Group> Records { get; } = new List<Group>();

        public GroupList GetGroupsByStaticContact(Contact contact, object sortCriteria)
        {
            return new GroupList(Records.Where(g => g.StaticContacts.Contains(contact)));
        }
    }
}

namespace Act.Framework.Opportunities
{
    public class Opportunity : Record
    {
        public List<Contact> Contacts { get; } = new List<Contact>();
    }

    public class OpportunityList : List<Opportunity>
    {
        public OpportunityList(IEnumerable<Opportunity> found) : base(found) { }
    }

    public class OpportunityManager
    {
        public List<Opportunity> Records { get; } = new List<Opportunity>();

        public OpportunityList GetOpportunitiesByContact(Guid contactID, object sortCriteria, object filter)
        {
            return new OpportunityList(Records.Where(o => o.Contacts.Any(c => c.ID == contactID)));
        }
    }
}

namespace Act.Framework.Histories
{
    public class HistoryType
    {
        public HistoryType(string name) { Name = name; }
        public string Name { get; }
    }

    public class History
    {
        private readonly HistoryManager manager;

        internal History(HistoryManager manager) { this.manager = manager; }

        public ContactList Contacts { get; internal set; }
        public GroupList Groups { get; internal set; }
        public CompanyList Companies { get; internal set; }
        public OpportunityList Opportunities { get; internal set; }
        public HistoryType Type { get; internal set; }
        public DateTime StartTime { get; internal set; }
        public string Regarding { get; internal set; }
        public string Details { get; internal set; }
        public Attachment Attachment { get; internal set; }
        public Guid RecordManagerID { get; internal set; }
        public Guid CreatorID { get; internal set; }

        /// <summary>Stores the history; until then the host does not keep it.</summary>
        public void Update()
        {
            if (!manager.Records.Contains(this))
                manager.Records.Add(this);
        }
    }

    public class HistoryManager
    {
        private readonly List<HistoryType> types = new List<HistoryType> { new HistoryType("E-mail Sent") };

        /// <summary>The stored histories.</summary>
        public List<History> Records { get; } = new List<History>();

        public HistoryType GetHistoryType(string name)
        {
            return types.Find(t => t.Name == name);
        }

        public History CreateHistory(ContactList contacts, GroupList groups, CompanyList companies,
            OpportunityList opportunities, Guid parentID, HistoryType type, bool isPrivate, DateTime startTime,
            DateTime endTime, string regarding, string details, Attachment attachment, Guid recordManagerID, Guid creatorID)
        {
            return new History(this)
            {
                Contacts = contacts, Groups = groups, Companies = companies, Opportunities = opportunities,
                Type = type, StartTime = startTime,
                Regarding = regarding, Details = details, Attachment = attachment,
                RecordManagerID = recordManagerID, CreatorID = creatorID
            };
        }
    }
}

namespace Act.Framework.SupplementalFiles
{
    public enum AttachmentMate { History, Note }

    public class Attachment
    {
        public Attachment(string displayName, string fileName) { DisplayName = displayName; FileName = fileName; }
        public string DisplayName { get; }
        /// <summary>Where the host keeps its copy of the file.</summary>
        public string FileName { get; }
    }

    public class SupplementalFileManager
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "crm-attachments", Guid.NewGuid().ToString());

        /// <summary>Copies the file into the host's own folder and keeps the given name for it.</summary>
        public Attachment CreateAttachment(AttachmentMate mate, string path, string displayName, bool flag)
        {
            string copy = Path.Combine(folder, mate.ToString(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(path, copy);
            return new Attachment(displayName, copy);
        }
    }
}
