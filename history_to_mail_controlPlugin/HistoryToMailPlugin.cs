/*
 * Adds a custom entry under the host's Write menu while a user is logged on, and opens a mail form
 * for the current contact when that entry is chosen. OnLoad stores the application object and
 * subscribes to its logon and logoff events. AfterLogon adds the menu item and registers its
 * command, and BeforeLogoff revokes the command and removes the item again. Menu items are found
 * by URN strings, and an item's parent menu is derived by cutting its URN at the last slash.
 */
using System;
using Act.UI;
using Act.UI.Core;
using history_to_mail_controlButton;

using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.Framework.Filters;
using Act.Framework.ActQL;
using Act.Framework.SupplementalFiles;

namespace history_to_mail_controlPlugin
{
    public class HistoryToMailPlugin : IPlugin
    {
        #region Private fields declaration

        private ActApplication _actApp;

        #endregion

        #region Public methods and functions
        public HistoryToMailPlugin() { }

        /// <summary>
        /// Must run before either event handler fires, since both reach the host through _actApp.
        /// </summary>
        public void OnLoad(ActApplication passedApp)
        {
            // Cache the current applications context
            _actApp = passedApp;

            // Register for events that will add\remove the menu item
            _actApp.AfterLogon += new EventHandler(AfterLogon);
            _actApp.BeforeLogoff += new EventHandler(BeforeLogoff);
        }

        void BeforeLogoff(object sender, EventArgs e)
        {
            RemoveMenuItem("act-ui://com.act/application/menu/write/history_to_mail_controlPlugin");
        }

        /// <summary>
        /// Revokes the command before removing the control. The control is looked up by its own URN
        /// and removed from the parent menu whose URN GetParentControlURN derives.
        /// </summary>
        void RemoveMenuItem(string urn)
        {
            _actApp.RevokeCommand(urn);
            CommandBarControl item = _actApp.Explorer.CommandBarCollection["Connected Menus"]
                                                     .ControlCollection[urn];

            _actApp.Explorer.CommandBarCollection["Connected Menus"]
                            .ControlCollection[GetParentControlURN(urn)].RemoveSubItem(item);
        }

        private string GetParentControlURN(string urn)
        {
            return urn.Substring(0, urn.LastIndexOf("/"));
        }

        void AfterLogon(object sender, EventArgs e)
        {
            AddMenuItem("act-ui://com.act/application/menu/write/history_to_mail_controlPlugin", "Send DalnoRel", setLoadMailForm);
        }

        /// <summary>
        /// Reads the contact selected at the moment the menu item is clicked and fills the form's
        /// recipient box with that contact's valid email address before showing the form.
        /// </summary>
        private void setLoadMailForm(string commandId)
        {
            Contact CurrentContact = ActApplication.Instance.ApplicationState.CurrentContact;
            MailForm mailForm = new MailForm(CurrentContact, ActApplication.Instance);
            mailForm.textBox_toAddr.Text = CurrentContact.ValidEmailAddress;
            mailForm.Show();

        }
       

        public void OnUnLoad()
        { }


        void AddMenuItem(string urn, string MenuText, CommandHandler Handler)
        {
            // Removing an existing item first keeps repeated logons from adding a second copy of
            // the menu entry.
            if ((AddMenuItemExists(urn)))
                RemoveMenuItem(urn);
            CommandBarControl ControlMenu = _actApp.Explorer.CommandBarCollection["Connected Menus"]
                                                            .ControlCollection[GetParentControlURN(urn)];

            CommandBarButton button = new CommandBarButton(MenuText, MenuText, null, urn, null, null) 
            { DisplayStyle = CommandBarControl.ItemDisplayStyle.Text };

            // The handler is registered under the same URN the button carries, which ties the
            // click to setLoadMailForm.
            _actApp.RegisterCommand(urn, Handler, RegisterType.Normal);
            ControlMenu.AddSubItem(button);
        }
        bool AddMenuItemExists(string urn)
        {
            return (_actApp.Explorer.CommandBarCollection["Connected Menus"]
                                    .ControlCollection[urn]) != null;
        }
        #endregion
    }
}
