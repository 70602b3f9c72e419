/*
 * Declares the contract for an input plugin that delivers keyboard and mouse events, either polled
 * with a timeout or pushed to registered listeners, and that can intercept single keys.
 */
using System;

using static Quaravel.API.Types;

namespace Quaravel.API
{
	public interface InputPlugin:
		Plugin
	{
		void init();
		void shutdown();

		//timeout is in ms.
		InputEvent grabEvent(int timeout);

		// for determining whether user is idle
		System.DateTime getLastEventTime();

		/// <summary>
		/// The returned int is the id that removeKeyListener takes.
		/// </summary>
		int addKeyListener(InputEvent.KeyListenDelegate dlg);
		void removeKeyListener(int id);
		
		int addMouseListener(InputEvent.MouseListenDelegate dlg);
		void removeMouseListener(int id);

		void startInterceptKey(InputEvent.KeyEvent key, bool exclusive);
		void endInterceptKey(InputEvent.KeyEvent key);
	}
}
