using System;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Barcode lot put into a bin, with the document and line that received it.
    /// </summary>
    public class LANTAVIAWareHouseLotInfo
    {
        public string LotNO;
        public string BinCode;
        public decimal LotQty;
        public string User;
        public DateTime MTime;
        public string ReturnDoc;
        public string ReturnDocLine;
    }
}
