/*
 * Validates IP and CIDR strings and matches addresses against CIDR ranges bit by bit.
 * verifyBanAddress accepts either form by trying verifyCIDRAddress first and then verifyIPAddress.
 * matchIPToCIDR uses getBit to compare the leading mask bits of two address byte arrays.
 * endpointToLong packs an endpoint's address and port into one long.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Quaravel.Tools
{
    public sealed class IpTools
    {
        //Return true if a string is a valid IP Address (e.g. "127.0.0.1")
        public static bool verifyIPAddress(String str, out IPAddress ipaddress)
        {
            // Any parse failure, including a null string, lands in the catch, so the method
            // returns false instead of throwing.
            try
            {
                ipaddress = IPAddress.Parse(str);

                return true;
            }
            catch
            {
                ipaddress = null;
                return false;
            }
        }

        //Return true if a string is a valid CIDR String(e.g. "127.0.0.1/24")
        public static bool verifyCIDRAddress(string cidr, out IPAddress ipaddress, out int mask)
        {
            mask = 0;
            ipaddress = null;

            try
            {
                String[] parts = cidr.Split('/');
                if (parts.Length != 2) return false;
                if(!verifyIPAddress(parts[0], out ipaddress)) return false;
                if (!Int32.TryParse(parts[1], out mask)) return false;
                // The 0–32 range is checked for every address family, so an IPv6 prefix above 32
                // returns false.
                if (mask > 32 || mask < 0) return false;
                return true;
            }
            catch {
                return false;
            }
        }

        //Is a valid IP Address (CIDR Address with /mask or a simple IP Address)
        public static bool verifyBanAddress(string ip)
        {
            IPAddress cidrIP = null;
            int cidrMask = 0;

            if (verifyCIDRAddress(ip, out cidrIP, out cidrMask)) return true;
            if (verifyIPAddress(ip, out cidrIP)) return true;
            else return false;
        }

        public static bool getBit(byte[] bytes, int bitindex)
        {
            // Bits are numbered from the most significant bit of byte 0: bitindex 10 gives byte 1,
            // bit 2 and mask 1 << 5 = 0x20.
            int byteindex = bitindex / 8;
            bitindex = bitindex % 8;
            int mask = 1 << (7 - bitindex);
            byte check = bytes[byteindex];
            return (check & mask) > 0;
        }

        public static bool matchIPToCIDR(IPAddress cidrIP, int cidrMask, IPAddress ipaddress)
        {
            if (cidrIP.Equals(ipaddress)) return true;

            byte[] b1 = cidrIP.GetAddressBytes();
            byte[] b2 = ipaddress.GetAddressBytes();

            // An IPv4 range never matches an IPv6 address, since their byte arrays are 4 and 16
            // bytes long.
            if (b1.Length != b2.Length) return false;

            for (int a = 0; a < b1.Length * 8; a++)
            {
                if (a >= cidrMask) break;
                bool bb1 = getBit(b1, a);
                bool bb2 = getBit(b2, a);

                if (bb1 != bb2) return false;
            }

            return true;
        }

        public static long endpointToLong(IPEndPoint ep)
        {
            byte[] ipbytes = ep.Address.GetAddressBytes();
            // The first four address bytes are read as an Int32 in machine byte order and
            // sign-extended to long. The port is shifted into the upper 32 bits and added, so port
            // 80 adds 80 × 2^32.
            long ip = BitConverter.ToInt32(ipbytes, 0);
            return ip + ((long)ep.Port << 32);
        }
    }
}
