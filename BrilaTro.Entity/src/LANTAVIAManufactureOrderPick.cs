/*
 * A header keyed by DetailID with user, time and work point, holding LANTAVIAManufactureOrderPicks
 * lines in details, which starts empty.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAManufactureOrderPick
    {
        public string DetailID;
        public string User;
        public DateTime MTime;
        public string WorkPoint;
        public List<LANTAVIAManufactureOrderPicks> details = new List<LANTAVIAManufactureOrderPicks>();
    }

    public class LANTAVIAManufactureOrderPicks
    {
        public int AllocateId;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string WHCode;
        public string SupplyType;
        public decimal BaseQtyN;
        public decimal BaseQtyD;
        /// <summary>
        /// An int like AllocateId, so it reads 0 when not set.
        /// </summary>
        public int ParentAllocateId;
        public decimal Factor;
        public string Define33;
    }
}
