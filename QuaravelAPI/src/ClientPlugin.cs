/*
 * Declares the contract for a client-side plugin that offers a form, a button, menu entries and a
 * config window, and that receives GUI messages and incoming string data.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using static Quaravel.API.Types;

namespace Quaravel.API
{
	public interface ClientPlugin:
		Plugin, MessageListener
	{
		/// <summary>
		/// cq is the ClientQuery the plugin can call back into.
		/// </summary>
		void init(ClientQuery cq);
		void shutdown();
		bool needsServerConnection();
		bool needsServersidePlugin();

		bool isAlwaysOpen();
		/**
		 * Allow the plugin to provide menu entries...
		 */
		List<MenuEntry> getMenuEntries();

		Form getForm();

		bool hasConfigWindow();
		void openConfigWindow();

		Image getButtonImage();
		string getButtonDescription();

		void incomingData(string data);
	}
}
