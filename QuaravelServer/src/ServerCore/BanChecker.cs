/*
 * Static helpers that check stored bans and delete expired ones. Each method catches its own
 * exceptions and logs them. On failure the checks fall back to returning false and the cleanup
 * stops, so a database error reads as no ban.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Quaravel.Tools;
using Quaravel.Server.Library;

namespace ServerCore
{
    public sealed class BanChecker
    {
        /// <summary>
        /// Returns true on the first ban whose kz text matches the address, either as a single
        /// address compared for equality or as a CIDR range. Text that parses as a plain address is
        /// never tried as CIDR, and text that parses as neither is skipped.
        /// </summary>
        public static bool CheckServerBan(SvServer parent, int serverId, IPAddress ipAddress)
        {
            List<Bans> checkedList;
            try
            {
                checkedList = Bans.get(parent.GetDatabase(), serverId);
                foreach (Bans ban in checkedList)
                {
                    string subject = ban.kz;
                    IPAddress banAddress = null;
                    int cidrNotation = 0;

                    if (IpTools.verifyIPAddress(subject, out banAddress))
                    {
                        if (banAddress.Equals(ipAddress) == false) continue;
                        return true;
                    }
                    else if (IpTools.verifyCIDRAddress(subject, out banAddress, out cidrNotation))
                    {
                        if (IpTools.matchIPToCIDR(banAddress, cidrNotation, ipAddress))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                parent.GetLog().ws(serverId, "BanCheck::checkForServerBan() : " + ex.Message);
            }

            return false;
        }

        public static bool CheckChannelBan(SvServer parent, ClientServer user, int voicegroupid, int channelid)
        {
            List<ChannelBan> checkedList;
            try
            {
                // Bans are fetched for the channel and matched by the user.
                checkedList = ChannelBan.get(parent.GetDatabase(), voicegroupid);
                // A single match is enough to return true; an empty list, or no match, gives
                // false.
                foreach (ChannelBan ban in checkedList)
                {
                    if (ban.user_id == channelid)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                parent.GetLog().ws(user.GetId(), "BanCheck::checkForChannelBan() : " + ex.Message);
            }

            return false;
        }

        public static void ClearExpiredBans(SvServer parent, ServerBase server)
        {
            try
            {
                // Both the server and the channel ban lists are fetched using the pg value of the
                // server's data.
                int voicegroupid = server.GetData().pg;
                List<Bans> checkedServerList = Bans.getRestricted(parent.GetDatabase(), voicegroupid);
                foreach (Bans checkedBan in checkedServerList)
                {
                    // A ban whose end has a year below 1900, such as DateTime.MinValue with year
                    // 1, is never removed here. Any other ban is deleted once its end is earlier
                    // than local DateTime.Now.
                    if (checkedBan.ld.Year >= 1900 && checkedBan.ld < DateTime.Now)
                    {
                        checkedBan.deleteBan();
                    }
                }
                {
                    // Channel bans follow the same rule. They share one try with the server loop,
                    // so an exception there skips this block as well.
                    List<ChannelBan> checkedChannelList = ChannelBan.getRestricted(parent.GetDatabase(), voicegroupid);
                    foreach(ChannelBan checkedBan in checkedChannelList)
                    {
                        if (checkedBan.endtime.Year >= 1900 && checkedBan.endtime < DateTime.Now)
                        {
                            checkedBan.deleteBan();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SvServer.LogException(ex);
                parent.GetLog().ws(server.GetId(), "BanCheck::checkEndTimes() : " + ex.Message);
            }
        }
    }
}
