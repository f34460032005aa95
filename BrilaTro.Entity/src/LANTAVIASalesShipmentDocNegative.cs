using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Negative sales shipment header. SDNRTCode names the return delivery that the lines refer to.
    /// </summary>
    public class LANTAVIASalesShipmentDocNegative
    {
        public string SDNNEGCode;
        public string User;
        public DateTime MTime;
        public string WorkPoint;
        public string WHCode;
        public bool UpdateStock;
        public bool UpdateTodoQuantity;
        public string SDNRTCode;
        public string ID;
        public List<LANTAVIASalesShipmentDocNegatives> details = new List<LANTAVIASalesShipmentDocNegatives>();
    }

    /// <summary>
    /// Negative line. SDNRTDetailID links it to a line of the delivery named by SDNRTCode.
    /// </summary>
    public class LANTAVIASalesShipmentDocNegatives
    {
        public string Sequence;
        public string InvCode;
        public string LogIds;
        public decimal Quantity;
        public decimal Amount;
        public string SDNRTDetailID;
        public string ProjectCode;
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
