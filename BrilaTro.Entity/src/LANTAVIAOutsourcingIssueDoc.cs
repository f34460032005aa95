/*
 * Defines an issue header whose details list holds LANTAVIAOutsourcingIssueDocs lines, plus a
 * negative header and a smaller line shape. Each full line carries item, quantity, amount, a
 * source line ID, batch and project fields and ten free text attributes; the smaller line keeps
 * only the first five of these. Both header lists start empty.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAOutsourcingIssueDoc
    {
        public string IssueCode;
        public string User;
        public DateTime MTime;
        public string DepCode;
        public string WHCode;
        /// <summary>
        /// UpdateStock and CompleteVerification are plain bools and read false unless set; this
        /// header has no UpdateTodoQuantity.
        /// </summary>
        public bool UpdateStock;
        public bool CompleteVerification;
        public string WorkPoint;
        /// <summary>
        /// SourceType and SourceCode are free strings on the header, while each line points at its
        /// own source line through SourceDetailID.
        /// </summary>
        public string SourceType;
        public string SourceCode;
        public string ID;
        public List<LANTAVIAOutsourcingIssueDocs> details = new List<LANTAVIAOutsourcingIssueDocs>();
    }

    public class LANTAVIAOutsourcingIssueDocs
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
    /// <summary>
    /// Negative header. Its lines use LANTAVIAOutsourcingIssueDocs and are held in OutsouceissDoc, not
    /// details.
    /// </summary>
    public class LANTAVIAOutsourcingIssueDoNegative
    {
        /// <summary>
        /// Unlike the issue header, this one has no WorkPoint and no update or verification flags.
        /// </summary>
        public string IssueNEGCode;
        public string User;
        public DateTime MTime;
        public string DepCode;
        public string WHCode;
        public string SourceType;
        public string SourceCode;
        public string ID;
        public List<LANTAVIAOutsourcingIssueDocs> OutsouceissDoc = new List<LANTAVIAOutsourcingIssueDocs>();
    }

    /// <summary>
    /// Lines of this shape are not held by the negative header above, which uses
    /// LANTAVIAOutsourcingIssueDocs instead.
    /// </summary>
    public class LANTAVIAOutsourcingIssueDoNegatives
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string SourceDetailID;
    }
}
