using System.Collections.Generic;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Transfer made from the transfer request named by TACode, from FromWHCode to ToWHCode.
    /// </summary>
    public class LANTAVIATransfer
    {
        public string TACode;
        public string User;
        public string WorkPoint;
        public string FromWHCode;
        public string ToWHCode;
        public string FromDepCode;
        public string ToDepCode;
        public bool UpdateStock;
        public bool UpdateTodoQuantity;
        public List<LANTAVIATransfers> details = new List<LANTAVIATransfers>();
    }

    /// <summary>
    /// Transfer line. TADetailID links it to a line of the request named by TACode.
    /// </summary>
    public class LANTAVIATransfers
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string TADetailID;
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
