using System.Collections.Generic;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Return against a sales delivery: SDNCode names the delivery and SOCode its sales order,
    /// and details starts empty.
    /// </summary>
    public class LANTAVIASalesDeliveryNoticeout
    {
        public string SDNCode;
        public string User;
        public string WorkPoint;
        public string SOCode;
        public List<LANTAVIASalesDeliveryNoticeouts> details = new List<LANTAVIASalesDeliveryNoticeouts>();
    }

    /// <summary>
    /// Returned line. SDNDetailID links it to a line of the delivery named by SDNCode.
    /// </summary>
    public class LANTAVIASalesDeliveryNoticeouts
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string SDNDetailID;
    }
}
