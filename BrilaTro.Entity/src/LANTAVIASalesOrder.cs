using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Sales order header copied from the purchase order named by POID, with details starting
    /// empty.
    /// </summary>
    public class LANTAVIASalesOrder
    {
        public string SOCode;
        public string User;
        public DateTime MTime;
        public string CusCode;
        public string DepCode;
        public string WorkPoint;
        public string POID;
        public string ID;
        public List<LANTAVIASalesOrders> details = new List<LANTAVIASalesOrders>();
    }

    /// <summary>
    /// Sales order line copied from the purchase order line named by PODetailID.
    /// </summary>
    public class LANTAVIASalesOrders
    {
        public string Sequence;
        public decimal Quantity;
        public string PODetailID;
    }
}
