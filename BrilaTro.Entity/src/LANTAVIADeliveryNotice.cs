/*
 * A header with vendor, department, work point, two document codes and an ID, holding
 * LANTAVIADeliveryNotices lines in details, which starts empty. Each line carries item, quantity,
 * amount, currency, unit price, a source line ID in OODetailID, batch and project fields and ten
 * free text attributes.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIADeliveryNotice
    {
        public string ODNCode;
        public string User;
        public DateTime MTime;
        public string VenCode;
        public string DepCode;
        public string OOCode;
        /// <summary>
        /// A plain bool, so an unset value reads as false.
        /// </summary>
        public bool CompleteVerification;
        public string ID;
        public string WorkPoint;
        public List<LANTAVIADeliveryNotices> details = new List<LANTAVIADeliveryNotices>();
    }

    public class LANTAVIADeliveryNotices
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string Currency;

        public decimal UnitPrice;

        public string OODetailID;

        public string ProjectCode;
        public string Version;
        public string Brand;
        public string BatchCode;
        public string cFree1;
        public string cFree2;
        public string cFree3;
        public string cFree4;
        public string cFree5;
        public string cFree6;
        public string cFree7;
        public string cFree8;
        public string cFree9;
        public string cFree10;
    }
}
