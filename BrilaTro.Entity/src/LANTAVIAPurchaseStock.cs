/*
 * Defines a receive header whose details list, which starts empty, holds
 * LANTAVIAPurchaseReceiveDocs lines, each of which may carry its own list of LOTNO entries.
 * UPDATECDEFIND is a separate flat record naming a table, a code and sequence, and two name and
 * value pairs. No type here computes anything.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAPurchaseReceiveDoc
    {
        public string ID;

        public string RCVTCode;
        public string User;
        public DateTime MTime;
        public string VenCode;
        public bool UpdateStock;
        public bool UpdateTodoQuantity;
        public string WHCode;
        public string DNCode;
        public string POCode;
        public string WorkPoint;
        public string DNRTCode;
        /// <summary>
        /// Enable and IsFillClose are properties, while the other header members are fields; both
        /// read false unless set.
        /// </summary>
        public bool Enable{ get; set; }
        public bool IsFillClose{ get; set; }
        public List<LANTAVIAPurchaseReceiveDocs> details = new List<LANTAVIAPurchaseReceiveDocs>();

    }

    public class LANTAVIAPurchaseReceiveDocs
    {
        public string Sequence;
        public string DNSequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string Currency;
        public decimal UnitPrice;


        public string DNDetailID;
        /// <summary>
        /// A line has three source line IDs, DNDetailID, DNRTDetailID and PODetailID, and nothing
        /// here requires any one of them to be set.
        /// </summary>
        public string DNRTDetailID;
        public string PODetailID;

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
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string LogIds { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until a caller assigns a list, and code that reads lot
        /// numbers must check for null first.
        /// </summary>
        public List<LOTNO> LOTNO { get; set; }
    }

    public class LOTNO
    {
        public string WorkPoint;
        public string LotNo;
        public decimal Quantity;
        public string Identification;
    }

    public class UPDATECDEFIND
    {
        public string WorkPoint;
        public string Code;
        public string Sequence;
        public string Delivery1Name;
        public string Delivery1Value;
        public string Delivery2Name;
        public string Delivery2Value;
        public string TableName;
    }
}
