/*
 * A header with department, warehouse, work point, source type and code, a MODetailID and two
 * update flags, holding rdrecords11 lines in details, which starts empty. Each line carries item,
 * quantity, amount, a source line ID, LogIds, batch and project fields and ten free text
 * attributes.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIARdrecord11
    {
        public string IssueCode { get; set; }
        public string User { get; set; }
        public DateTime MTime { get; set; }
        public string DepCode { get; set; }
        public string WHCode { get; set; }
        public string WorkPoint { get; set; }
        public bool UpdateStock { get; set; }
        public string SourceType { get; set; }
        public string SourceCode { get; set; }
        public string MODetailID { get; set; }
        public bool UpdateTodoQuantity { get; set; }
        public string ID { get; set; }
        public List<rdrecords11> details = new List<rdrecords11>();
    }

    public class rdrecords11
    {
        public string Sequence { get; set; }
        public string InvCode { get; set; }
        public string LogIds { get; set; }
        public decimal Quantity { get; set; }
        public decimal Amount { get; set; }
        public string SourceDetailID { get; set; }
        /// <summary>
        /// The members from Sequence through SourceDetailID are properties; from here on the
        /// members are plain fields.
        /// </summary>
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
