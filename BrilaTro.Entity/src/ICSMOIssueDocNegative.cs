/*
 * A header with codes, source fields and two update flags, holding ICSMOIssueDocNegatives lines in
 * details, which starts as an empty list. Each line carries item code, quantity, amount, a source
 * line ID and ten free text attributes.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class ICSMOIssueDocNegative
    {
        public string IssueNEGCode;
        public string User;
        public DateTime MTime;
        public string ID;
        public string DepCode;
        /// <summary>
        /// Both flags are plain bools, so an unset value reads as false.
        /// </summary>
        public bool UpdateStock;
        public bool UpdateTodoQuantity;
        public string WorkPoint;
        public string WHCode;
        public string SourceType;
        public string SourceCode;
        public string MODetailID;
        public List<ICSMOIssueDocNegatives> details = new List<ICSMOIssueDocNegatives>();
    }

    public class ICSMOIssueDocNegatives
    {
        public string Sequence;
        public string InvCode;
        /// <summary>
        /// The only property on the line type; every other member is a public field.
        /// </summary>
        public string LogIds { get; set; }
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
