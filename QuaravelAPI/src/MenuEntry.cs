/*
 * Describes one menu item: which main or context menu it belongs to, its name, optional parent and
 * icon, the label text and the delegate to run. The three constructors differ only in whether
 * parentname and icon are set; the omitted ones stay null.
 */
using System.Drawing;

namespace Quaravel.API
{
    public class MenuEntry
    {
        public enum MenuEntryType
        {
            USER_CONTEXT_ENTRY,
            CHANNEL_CONTEXT_ENTRY,
            VOICEGROUP_CONTEXT_ENTRY,
            MAIN_MENU_ENTRY
        }
        public delegate void MenuEntryDelegate(object data);

        public MenuEntryType type;
        public string name;
        public string parentname;
        public string text;
        public Image icon;
        public MenuEntryDelegate dlg;
        /// <summary>
        /// No constructor sets this; it stays null until the creating code assigns the owning
        /// plugin.
        /// </summary>
        public ClientPlugin plugin;

        public MenuEntry(MenuEntryType type, string name, string text, MenuEntryDelegate dlg)
        {
            this.type = type;
            this.name = name;
            this.text = text;
            this.dlg = dlg;
        }

        public MenuEntry(MenuEntryType type, string name, string parentname, string text, MenuEntryDelegate dlg)
        {
            this.type = type;
            this.name = name;
            this.parentname = parentname;
            this.text = text;
            this.dlg = dlg;
        }

        public MenuEntry(MenuEntryType type, string name, string parentname, string text, Image icon, MenuEntryDelegate dlg)
        {
            this.type = type;
            this.name = name;
            this.parentname = parentname;
            this.text = text;
            this.dlg = dlg;
            this.icon = icon;
        }
    }
}
