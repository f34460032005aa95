/*
 * Defines a receive header in three levels, a flat issue shape and one small record.
 * LANTAVIAManufactureReceiveDoc holds LANTAVIAManufactureReceiveDocs lines in details, and each
 * line holds LANTAVIAManufactureReceiveDocss sub-lines in detailss, which add a PickID and
 * warehouse code. LANTAVIAManufactureReceiveDocam puts header fields and one line's fields in a
 * single object. Every list here starts empty, so callers can add to it without creating it.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAManufactureReceiveDoc
    {
        public string MRCVCode;
        public string User;
        public DateTime MTime;
        public string WorkPoint;
        public string DepCode;
        public string WHCode;
        /// <summary>
        /// UpdateStock, UpdateTodoQuantity and CompleteVerification are plain bools, so each reads
        /// false unless set.
        /// </summary>
        public bool UpdateStock;
        public bool UpdateTodoQuantity;
        public string MOCode;
        public bool CompleteVerification;
        public string ID;
        public List<LANTAVIAManufactureReceiveDocs> details = new List<LANTAVIAManufactureReceiveDocs>();
    }

    public class LANTAVIAManufactureReceiveDocs
    {
        public string Reason;
        public string Sequence;
        public string InvCode;
        public string LogIds { get; set; }
        public decimal Quantity;
        public decimal Amount;
        public string MODetailID;
        /// <summary>
        /// Each line owns its own sub-line list, so sub-lines stay grouped under the line they were
        /// added to.
        /// </summary>
        public List<LANTAVIAManufactureReceiveDocss> detailss = new List<LANTAVIAManufactureReceiveDocss>();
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

    public class LANTAVIAManufactureReceiveDocss
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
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
    #region 生产订单材料出库
    /// <summary>
    /// Unlike the header above, this type keeps one item's quantity and attribute fields beside the
    /// header fields, so one object describes one item.
    /// </summary>
    public class LANTAVIAManufactureReceiveDocam
    {
        #region 出库单主表
        public string User;
        public string UserName;
        public DateTime MTime;
        public string WorkPoint;
        public string WHCode;
        public string DepCode;
        public bool UpdateStock;
        public bool UpdateTodoQuantity;
        public bool CompleteVerification;
        #endregion
        #region 出库单子表
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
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
        #endregion
        #region 出库单子表2
        public List<LANTAVIAManufactureReceiveDocams> details = new List<LANTAVIAManufactureReceiveDocams>();

        #endregion

    }
    /// <summary>
    /// Declares no members, so the details list of LANTAVIAManufactureReceiveDocam can only hold
    /// instances that carry no data.
    /// </summary>
    public class LANTAVIAManufactureReceiveDocams
    {
    }
    #endregion

    /// <summary>
    /// A flat record of two string codes, an int and two decimals, not linked to the other types
    /// here.
    /// </summary>
    public class FTMO
    {
        public string MOCODE { get; set; }
        public string ALLID { get; set; }
        public int NUMBER { get; set; }
        public decimal bl { get; set; }
        public decimal bla { get; set; }
    }
}
