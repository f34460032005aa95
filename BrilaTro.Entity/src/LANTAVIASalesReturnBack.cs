using System;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Header-only record keyed by SDNRTCode.
    /// </summary>
    public class LANTAVIASalesReturnBack
    {
        public string SDNRTCode;
        public string User;
        public string WorkPoint;
        public DateTime MTime;
    }
}
