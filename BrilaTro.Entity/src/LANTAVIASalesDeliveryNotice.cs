/*
 * A header with customer, department, work point, two document codes and an ID, holding
 * LANTAVIASalesDeliveryNotices lines in details, which starts empty; each line has only item,
 * quantity, amount and a source line ID in SODetailID.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIASalesDeliveryNotice
    {
        public string SDNCode;
        public string User;
        public DateTime MTime;
        public string CusCode;
        public string DepCode;
        public string WorkPoint;
        public string SOCode;
        public string ID;
        public List<LANTAVIASalesDeliveryNotices> details = new List<LANTAVIASalesDeliveryNotices>();
    }

    public class LANTAVIASalesDeliveryNotices
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string SODetailID;
    }
}
