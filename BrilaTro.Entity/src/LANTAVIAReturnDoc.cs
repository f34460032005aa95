using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Return header. Its lines are LANTAVIABrrowDocs, not LANTAVIAReturnDocs, and details starts empty.
    /// </summary>
    public class LANTAVIAReturnDoc
    {
        public string DepCode;
        public string WHCode;
        public string User;
        public string WorkPoint;
        public bool UpdateStock;
        public string SourceCode;
        public DateTime MTime;
        public List<LANTAVIABrrowDocs> details = new List<LANTAVIABrrowDocs> ();
    }

    /// <summary>
    /// The same shape as LANTAVIABrrowDocs, but LANTAVIAReturnDoc does not use this type for its lines.
    /// </summary>
    public class LANTAVIAReturnDocs
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;

        public string SourceDetailID;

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
