/*
 * Declares the plugin contract for checking a user's credentials against one server.
 */
using System.Collections.Generic;

using static Quaravel.API.Types;

namespace Quaravel.API
{
	public interface AuthenticationPlugin:
		Plugin
	{
		AuthenticationPlugin init(ServerQuery cq, Dictionary<string, string> config);
        /// <summary>
        /// Passed by ref, so an implementation can replace the caller's roles dictionary and
        /// exact_roles flag.
        /// </summary>
        AuthResult authenticate(string username, string password, int server_id, ref Dictionary<int, int> roles, ref bool exact_roles);
	}
}
