using System.Collections.Generic;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Request fields of an arrival: DNCode names the arrival, ASNNO the delivery whose barcodes
    /// are received, and details holds purchase order lines.
    /// </summary>
    public partial class ICSPOArrive
    {
        public string User;
        public string DNCode;
        public string ASNNO;
        public List<ICSPODetail> details = new List<ICSPODetail>();
    }
}
