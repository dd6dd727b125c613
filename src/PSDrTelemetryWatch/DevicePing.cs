/*
 * Network helpers. One pings a device up to three times, one tests internet reachability by
 * opening a web page, and one classifies a port name as WSD, IPv4 or IPv6 purely from its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net;
using System.Net.NetworkInformation;

namespace PSDrTelemetryWatch
{
    public static class DevicePing
    {
        public static bool Ping(string csdeviceIPAddress)
        {
            bool bResult = false;

            try
            {
                // A null or empty address returns false without pinging. Any exception thrown
                // while pinging also ends in false.
                if (string.IsNullOrEmpty(csdeviceIPAddress) == false)
                {
                    Ping pingSender = new Ping();
                    PingReply reply;
                    //try three times (as there can be some packet drops)
                    int pingCount = 0;
                    do
                    {
                        // Each attempt waits up to 5000 ms. With at most three attempts, an
                        // unreachable device can take about 15 seconds.
                        reply = pingSender.Send(csdeviceIPAddress, 5000);
                        pingCount++;
                    } while (pingCount != 3 && reply.Status != IPStatus.Success);

                    // Only the status of the last reply decides the result.
                    if (reply.Status == IPStatus.Success)
                    {
                        bResult = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return bResult;
        }

        public static bool IsInternetConnected()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Success only requires the response stream to open. Any failure, such as DNS,
                    // timeout or HTTP error, is caught and reported as false.
                    using (var stream = client.OpenRead("http://www.vendor.example/"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public static string CheckIpAddressType(string portName)
        {
            // default is IPv4. e.g. WSD-b7222362169f.935da835-a418-5b49-b128-30f0d529b3bd, 192.168.1.1
            string IPtype = string.Empty;

            if (string.IsNullOrEmpty(portName))
                return IPtype;

            // The check ignores case and runs before the colon count, so any name containing "wsd"
            // is classed as WSD.
            if(portName.ToLower().Contains("wsd"))
            {
                IPtype = "WSD";
                return IPtype;
            }

            int colonCount = portName.Remove(0,3).Count(x => x == ':');

            if (colonCount > 1)
            {
                IPtype = "TCP_IPV6"; //e.g. IP_2001:db8:102:4057:7359:b98e:3049:be84
            }
            else
            {
                IPtype = "TCP_IPV4"; //e.g. IP_203.0.113.38
            }
            return IPtype;
        }
    }
}
