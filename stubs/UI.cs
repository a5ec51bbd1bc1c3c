// Stand-in for the CRM host's SDK (Act.UI and Act.Shared): the application object, its command
// bars and commands, and the plug-in contract, holding only what the add-on and the stand-in
// host call.
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.Framework.Contacts;
using Act.UI.Core;

namespace Act.Shared.ComponentModel
{
    /// <summary>Marks a control that the host may place on a layout.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomControlAttribute : Attribute
    {
        public CustomControlAttribute(bool isCustomControl) { IsCustomControl = isCustomControl; }
        public bool IsCustomControl { get; }
    }
}

namespace Act.UI
{
    public class ActApplication
    {
        private readonly Dictionary<string, CommandHandler> commands = new Dictionary<string, CommandHandler>();

        public ActApplication() { Instance = this; }

        public static ActApplication Instance { get; private set; }
        public ApplicationState ApplicationState { get; } = new ApplicationState();
        public ActFramework ActFramework { get; } = new ActFramework();
        public Explorer Explorer { get; } = new Explorer();

        public event EventHandler AfterLogon;
        public event EventHandler BeforeLogoff;

        public void RegisterCommand(string urn, CommandHandler handler, RegisterType type)
        {
            commands[urn] = handler;
        }

        public void RevokeCommand(string urn)
        {
            commands.Remove(urn);
        }

        /// <summary>Runs the command registered under the URN, as choosing a menu item does;
        /// throws KeyNotFoundException when none is.</summary>
        public void RunCommand(string urn)
        {
            commands[urn](urn);
        }

        public void Logon()
        {
            AfterLogon?.Invoke(this, EventArgs.Empty);
        }

        public void Logoff()
        {
            BeforeLogoff?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationState
    {
        public Contact CurrentContact { get; set; }
    }

    public class Explorer
    {
        public Explorer()
        {
            CommandBar menus = new CommandBar();
            menus.ControlCollection.Add(new CommandBarControl("Write", "act-ui://com.act/application/menu/write"));
            CommandBarCollection.Add("Connected Menus", menus);
        }

        public CommandBarCollection CommandBarCollection { get; } = new CommandBarCollection();
    }
}

namespace Act.UI.Core
{
    public interface IPlugin
    {
        void OnLoad(ActApplication app);
        void OnUnLoad();
    }

    public delegate void CommandHandler(string commandId);

    public enum RegisterType { Normal }

    public class CommandBarControl
    {
        public enum ItemDisplayStyle { Text }

        public CommandBarControl(string text, string urn) { Text = text; Urn = urn; }

        public string Text { get; }
        public string Urn { get; }
        public ItemDisplayStyle DisplayStyle { get; set; }
        public List<CommandBarControl> SubItems { get; } = new List<CommandBarControl>();

        public void AddSubItem(CommandBarControl item)
        {
            SubItems.Add(item);
        }

        public void RemoveSubItem(CommandBarControl item)
        {
            SubItems.Remove(item);
        }
    }

    /// <summary>A menu item that runs the command registered under its URN.</summary>
    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(string text, string toolTipText, object image, string urn, object reserved1, object reserved2)
            : base(text, urn) { }
    }

    public class CommandBar
    {
        public CommandBarControlCollection ControlCollection { get; } = new CommandBarControlCollection();
    }

    public class CommandBarControlCollection : List<CommandBarControl>
    {
        /// <summary>The control with this URN anywhere in the bar, or null.</summary>
        public CommandBarControl this[string urn]
        {
            get { return Find(this, urn); }
        }

        private static CommandBarControl Find(List<CommandBarControl> controls, string urn)
        {
            foreach (CommandBarControl control in controls)
            {
                CommandBarControl found = control.Urn == urn ? control : Find(control.SubItems, urn);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class CommandBarCollection : Dictionary<string, CommandBar> { }
}
