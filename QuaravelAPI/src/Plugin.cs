/*
 * Declares the identity, version and type queries shared by every plugin kind, plus a GUI message
 * callback.
 */
using static Quaravel.API.Types;

namespace Quaravel.API
{
	public interface MessageListener
	{
		void message(GuiMessage msg);
	}

	public interface Plugin
	{
		string getID();
		string getName();
		string getDescription();

		int getVersionMajor();
		int getVersionMinor();

		PluginType getPluginType();
	}
}
