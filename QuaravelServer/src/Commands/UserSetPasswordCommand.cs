/*
 * Sets a stored account's password from a user id and a text field. When the requester targets
 * another user, it needs "SU,SUM" if D.rp is true, or IU otherwise. The new text must be at least
 * 4 characters long, and D.rp must be true for every request. The record is then loaded, given the
 * new qo with qs cleared, and saved with j(), and the reply is age(userId).
 */
namespace Commands
{
    using ServerCore;
    using Quaravel.Server.Library;
    using Quaravel.Server.Library.Commands;
    using System;

    public class UserSetPasswordCommand : Command
    {
        public override string __n5feceb66ffc86f38d952786c()
        {
            return Handler.GetName(this);
        }

        public override void __n5feceb66ffc86f38d952786c(ConnectionLog packet, ClientConnection2 client, ClientServer server)
        {
            Handler.Handle(this, packet, client, server);
        }

        internal class Handler
        {
            internal static string GetName(object self)
            {
                return "user_set_password";
            }

            internal static void Handle(object self, ConnectionLog packet, ClientConnection2 client, ClientServer server)
            {
                int userId = packet.GetNumber(0);
                string password = packet.GetText(1);
                try
                {
                    // Changing one's own password skips the permission block.
                    if (client.GetUserData().qm != userId)
                    {
                        // Unlike user_modify, there is no extra IU check tied to a role id here.
                        // Only D.rp decides between "SU,SUM" and IU.
                        if (D.rp(((Command) self).Server.GetDatabase(), userId, server.GetId()))
                        {
                            if (!client.GetChannelAccess().HasValue("SU,SUM", 0))
                            {
                                client.SendNow(CommandBuilder.u());
                                return;
                            }
                        }
                        else if (!client.GetChannelAccess().HasValue("IU", 0))
                        {
                            client.SendNow(CommandBuilder.u());
                            return;
                        }
                    }
                    // Texts shorter than 4 characters get ahd(). For example, "abc" (3) is refused
                    // and "abcd" (4) passes.
                    if (password.Length < 4)
                    {
                        client.SendNow(CommandBuilder.ahd());
                    }
                    else if (!D.rp(((Command) self).Server.GetDatabase(), userId, server.GetId()))
                    {
                        // D.rp is checked again for every request, self-changes included. When it
                        // is false the reply is y() and nothing is saved, so a request about
                        // another user that passed the IU branch above still ends here.
                        client.SendNow(CommandBuilder.y());
                    }
                    else
                    {
                        // The stored record is loaded first, so only qo and qs change before j()
                        // saves it.
                        D user = new D(((Command) self).Server.GetDatabase(), userId) { qo = password, qs = false };
                        try
                        {
                            user.j();
                            client.SendNow(CommandBuilder.age(userId));
                        }
                        catch (Exception innerEx)
                        {
                            SvServer.LogException(innerEx);
                            // An inner failure sends V() and rethrows. The outer catch logs it
                            // again and sends a second V().
                            client.SendNow(CommandBuilder.V());
                            throw new Exception("Parser::user_set_password() : " + innerEx.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SvServer.LogException(ex);
                    client.SendNow(CommandBuilder.V());
                    ((Command) self).Server.GetLog().wt(client, "Parser::user_set_password() : " + ex.Message);
                }
            }
        }
    }
}
