using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Sales shipment header. SDNCode names the sales delivery that the lines refer to, and
    /// details starts empty.
    /// </summary>
    public class LANTAVIASalesShipmentDoc
    {
        public string SSDCode;
        public string User;
        public DateTime MTime;
        public string WorkPoint;
        public string WHCode;
        public bool UpdateStock;
        public bool UpdateTodoQuantity;
        public string SDNCode;
        public string ID;
        public List<LANTAVIASalesShipmentDocs> details = new List<LANTAVIASalesShipmentDocs>();
    }

    /// <summary>
    /// Shipment line. SDNDetailID links it to a line of the delivery named by SDNCode.
    /// </summary>
    public class LANTAVIASalesShipmentDocs
    {
        public string Sequence;
        public string InvCode;
        public string LogIds;
        public decimal Quantity;
        public decimal Amount;
        public string SDNDetailID;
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
