/*
 * A header with code, user, time, work point and ID, holding LANTAVIAManufactureOrders lines in
 * details, which starts empty; each line carries its own department and warehouse codes and a
 * start and due date.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAManufactureOrder
    {
        public string MOCode;
        public string User;
        public DateTime MTime;
        public string WorkPoint;
        public string ID;
        public List<LANTAVIAManufactureOrders> details = new List<LANTAVIAManufactureOrders>();
    }

    public class LANTAVIAManufactureOrders
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string DepCode;
        public string WHCode;
        public DateTime StartDate;
        public DateTime DueDate;
    }
}
