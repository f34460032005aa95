/*
 * A flat record of one code, work point, user and time.
 */
using System;

namespace BrilaTro.Entity
{
    public class LANTAVIAOutsourcingOrderPick
    {
        public string OOCode;
        public string WorkPoint;
        public string User;
        public DateTime MTime;
    }
}
