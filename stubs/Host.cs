// Stand-in for the CRM host program: one window with the "Connected Menus" bar, a contact list
// that sets the current contact, and a layout area. Like the CRM, it loads the add-on from the
// folder it runs from, logs on, and logs off when the window closes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Shared.ComponentModel;
using Act.UI;
using Act.UI.Core;

namespace CrmStandIn
{
    static class Program
    {
        /// <summary>Takes the contacts file: one contact a line,
        /// name|e-mail|company|static groups|opportunities, the last two comma-separated.</summary>
        [STAThread]
        static void Main(string[] args)
        {
            ActApplication app = new ActApplication();
            LoadContacts(app.ActFramework, args[0]);
            Application.Run(new HostWindow(app));
        }

        static void LoadContacts(ActFramework crm, string path)
        {
            foreach (string line in File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                string[] field = line.Split('|');
                Contact contact = new Contact { FullName = field[0], ValidEmailAddress = field[1] };
                if (field[2] != "")
                    contact.CompanyID = Named(crm.Companies.Records, field[2]).ID;
                foreach (string group in Names(field[3]))
                    Named(crm.Groups.Records, group).StaticContacts.Add(contact);
                foreach (string opportunity in Names(field[4]))
                    Named(crm.Opportunities.Records, opportunity).Contacts.Add(contact);
                crm.Contacts.Records.Add(contact);
            }
        }

        static IEnumerable<string> Names(string list)
        {
            return list.Split(',').Select(n => n.Trim()).Where(n => n != "");
        }

        static T Named<T>(List<T> records, string name) where T : Record, new()
        {
            T record = records.FirstOrDefault(r => r.Name == name);
            if (record == null)
                records.Add(record = new T { Name = name });
            return record;
        }
    }

    class HostWindow : Form
    {
        private readonly ActApplication app;
        private readonly List<IPlugin> plugins = new List<IPlugin>();

        public HostWindow(ActApplication app)
        {
            this.app = app;
            Text = "CRM stand-in";
            ClientSize = new Size(640, 360);

            ListBox contacts = new ListBox { Dock = DockStyle.Left, Width = 220, DisplayMember = "FullName" };
            contacts.Items.AddRange(app.ActFramework.Contacts.Records.ToArray());
            contacts.SelectedIndexChanged += (s, e) => app.ApplicationState.CurrentContact = (Contact)contacts.SelectedItem;
            FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(10) };
            Controls.Add(layout);
            Controls.Add(contacts);
            contacts.SelectedIndex = 0;

            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                foreach (Type type in Assembly.LoadFrom(file).GetTypes().Where(t => t.IsClass && !t.IsAbstract))
                {
                    if (typeof(IPlugin).IsAssignableFrom(type))
                    {
                        IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
                        plugin.OnLoad(app);
                        plugins.Add(plugin);
                    }
                    CustomControlAttribute mark = (CustomControlAttribute)Attribute.GetCustomAttribute(type, typeof(CustomControlAttribute));
                    if (typeof(Control).IsAssignableFrom(type) && mark != null && mark.IsCustomControl)
                        layout.Controls.Add((Control)Activator.CreateInstance(type));
                }
            app.Logon();

            // The menus are shown as they stand after logon.
            MenuStrip menu = new MenuStrip();
            foreach (CommandBarControl control in app.Explorer.CommandBarCollection["Connected Menus"].ControlCollection)
                menu.Items.Add(MenuItem(control));
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        private ToolStripMenuItem MenuItem(CommandBarControl control)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(control.Text);
            foreach (CommandBarControl sub in control.SubItems)
                item.DropDownItems.Add(MenuItem(sub));
            if (control is CommandBarButton)
                item.Click += (s, e) => app.RunCommand(control.Urn);
            return item;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            app.Logoff();
            foreach (IPlugin plugin in plugins)
                plugin.OnUnLoad();
            base.OnFormClosed(e);
        }
    }
}
