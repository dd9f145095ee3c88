using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace briredor.Tools
{
    /// <summary>
    /// A Class to perform ping action more easily
    /// </summary>
    public class PingHelper
    {
        /// <summary>
        /// Host/IP
        /// </summary>
        public string IP{ get; set; }
        /// <summary>
        /// Timeout
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// Count the echo for ping
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// Replied IP, if host is valid
        /// </summary>
        public string ReplyIP { get; set; }

        public List<PingReply> Replies { get; set; }

        public PingHelper(string ip, int timeout = 2, int count = 4)
        {
            this.IP = ip;
            this.Timeout = timeout;
            this.Count = count;
        }

        /// <summary>
        /// Perform the PING to IP/Host using the variables in here
        /// </summary>
        public void Fire()
        {
            Replies = Snippets.GetPing(IP, Timeout, Count);
        }

        /// <summary>
        /// Get the average ping of the ping returned
        /// </summary>
        public long GetAveragePing(int max = 50, bool random = false, int randomin = 0)
        {
            // -1 means Fire has not run yet.
            if (Replies == null)
                return -1;

            var ave = Snippets.GetAveragePing(Replies, IP, Timeout, Count, 0L);

            // Above max the result is capped to max, or drawn from randomin up to max - 1; a
            // randomin above max makes Random.Next throw.
            if(ave.Item2 > max)
            {
                if (random)
                {
                    Random rnd = new Random((int)DateTime.Now.Ticks);
                    return rnd.Next(randomin, max);
                }
                else
                    return max;
            }

            return ave.Item2;
        }

        /// <summary>
        /// Count average ping from the ping returned
        /// Lost or others won't included
        /// </summary>
        public long GetAverageValidPing()
        {
            int valid = 0;
            long time = 0;
            if (Replies != null)
                foreach(var ping in Replies)
                    if(ping.Status == IPStatus.Success)
                    {
                        valid++;
                        time += ping.RoundtripTime;
                    }

            // -1 when Fire has not run or no echo succeeded.
            if (valid == 0)
                return -1;

            // Integer division truncates, so replies of 10 ms and 11 ms average to 10.
            return time/valid;
        }

        /// <summary>
        /// Packet loss in percentile
        /// </summary>
        public long GetLoss()
        {
            int valid = 0;
            if (Replies != null)
                foreach (var ping in Replies)
                    if (ping.Status == IPStatus.Success)
                        valid++;

            // Divides by Count, not by the number of replies, so with no replies this is 100. It
            // truncates: 1 success out of 3 gives 66.
            return (int)(((float)(Count - valid) / (float)Count)*100.0f);
        }

        /// <summary>
        /// Get IP reply of the successful ping
        /// </summary>
        public string GetRealIP()
        {
            // Returns the first successful reply's address, or the configured host when none
            // succeeded.
            if(Replies != null)
                foreach (var ping in Replies)
                    if (ping.Status == IPStatus.Success)
                        return ping.Address.ToString();

            return IP;
        }
    }
}
