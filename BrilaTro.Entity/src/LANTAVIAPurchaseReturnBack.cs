/*
 * A flat request of one code with user, work point and time.
 */
using System;

namespace BrilaTro.Entity
{
    public class LANTAVIAPurchaseReturnBack
    {
        public string DNRTCode;
        public string User;
        public string WorkPoint;
        public DateTime MTime;
    }
}
