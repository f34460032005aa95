using System;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Purchase order line. LOTNO is a plain string here, unlike the LOTNO list type in
    /// LANTAVIAPurchaseReceiveDocs.
    /// </summary>
    public class ICSPODetail
    {
       public string LOTNO; 
        public decimal Quantity; 
        public string Sequence; 
        public string InvCode; 
        public decimal Amount;
        public string Currency; 
        public decimal UnitPrice;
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
   public string LogIds { get; set; }
}
}
