/*
 * A header with department, work point, a code and an ID, holding LANTAVIAPurchaseRequisitions
 * lines in details, which starts empty. Each line has a required date and an arrive date, and both
 * are DateTime.MinValue unless set.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAPurchaseRequisition
    {
        public string PRCode;
        public string User;
        public DateTime MTime;
        public string DepCode;
        public string WorkPoint;
        public string ID;
        public List<LANTAVIAPurchaseRequisitions> details = new List<LANTAVIAPurchaseRequisitions>();
    }

    public class LANTAVIAPurchaseRequisitions
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public DateTime RequirDate;
        public DateTime ArriveDate;
        public string Currency;
        public decimal UnitPrice;
    }
}
