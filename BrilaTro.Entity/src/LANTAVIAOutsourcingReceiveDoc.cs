/*
 * Defines a receive header and a negative receive header, each holding lines in a details list
 * that starts empty. Each receive line of type LANTAVIAOutsourcingReceiveDocs holds its own
 * detailss list of LANTAVIAOutsourcingReceiveDocss sub-lines, which repeat the price and source
 * IDs and add a PickID and warehouse code. Negative lines point back through ODNRTDetailID rather
 * than through the ODN and OO line IDs. No type here computes anything; Amount and UnitPrice are
 * stored as given.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAOutsourcingReceiveDoc
    {
        public string ORCVTCode;
        public string User;
        public DateTime MTime;
        public string VenCode;
        public string WorkPoint;
        public string WHCode;
        public bool UpdateStock;
        public bool UpdateTodoQuantity;
        public string ODNCode;
        public string ID;
        /// <summary>
        /// CompleteVerification, Enable and IsFillClose are plain bool fields beside the two update
        /// flags, so each reads false unless set.
        /// </summary>
        public bool CompleteVerification;
        public string OOCode;
        public bool Enable;    
        public bool IsFillClose;
        public List<LANTAVIAOutsourcingReceiveDocs> details = new List<LANTAVIAOutsourcingReceiveDocs>();
    }

    public class LANTAVIAOutsourcingReceiveDocs
    {
        public string Reason;
        public string Sequence;
        /// <summary>
        /// Held as a separate string from Sequence; nothing here keeps the two equal.
        /// </summary>
        public string ODNSequence;
        public string InvCode;
        public string LogIds { get; set; }
        public decimal Quantity;
        public decimal Amount;
        public string Currency;
        public decimal UnitPrice;
        public string ODNDetailID;
        public string OOID;
        public string OODetailID;
        /// <summary>
        /// Each receive line owns its own sub-line list, so sub-lines stay grouped under the line
        /// they were added to.
        /// </summary>
        public List<LANTAVIAOutsourcingReceiveDocss> detailss = new List<LANTAVIAOutsourcingReceiveDocss>();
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

    public class LANTAVIAOutsourcingReceiveDocss
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string Currency;
        public decimal UnitPrice;

        public string ODNDetailID;

        public string OOID;

        public string OODetailID;

        /// <summary>
        /// PickID and WHCode are what the sub-line adds beyond the fields it repeats from its
        /// parent line.
        /// </summary>
        public string PickID;
        public string WHCode;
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

    public class LANTAVIAOutsourcingReceiveDocNegative
    {
        /// <summary>
        /// This header keeps UpdateStock and UpdateTodoQuantity but has no CompleteVerification,
        /// Enable or IsFillClose, and it refers to a document through ODNRTCode rather than ODNCode
        /// and OOCode.
        /// </summary>
        public string ORCVNEGCode;
        public string User;
        public DateTime MTime;
        public string VenCode;
        public string WorkPoint;
        public string WHCode;
        public bool UpdateStock;
        public bool UpdateTodoQuantity;
        public string ODNRTCode;
        public string ID;
        public List<LANTAVIAOutsourcingReceiveDocNegatives> details = new List<LANTAVIAOutsourcingReceiveDocNegatives>();
    }

    public class LANTAVIAOutsourcingReceiveDocNegatives
    {
        public string Sequence;
        public string InvCode;
        /// <summary>
        /// LogIds is a property, while the other members of this line are fields.
        /// </summary>
        public string LogIds { get; set; }
        public decimal Quantity;
        public decimal Amount;
        public string Currency;
        public decimal UnitPrice;

        public string ODNRTDetailID;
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
