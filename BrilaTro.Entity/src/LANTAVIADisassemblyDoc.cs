/*
 * A flat request of one ID with user, work point, time and a single stock update flag.
 */
using System;

namespace BrilaTro.Entity
{
    public class LANTAVIADisassemblyDoc
    {
        public string ID { get; set; }
        public string User { get; set; }
        public string WorkPoint { get; set; }
        public bool UpdateStock { get; set; }
        public DateTime MTime { get; set; }
    }


}
