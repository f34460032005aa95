/*
 * A header with department, memo, in and out warehouse codes and two update flags, holding
 * LANTAVIAAssemVouchs lines in details. Every member is an auto-property, and details has no
 * initializer, so it is null until a caller assigns a list.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAAssemVouch
    {
        public string DepCode { get; set; }
        public string cMemo { get; set; }
        public string User { get; set; }
        public bool UpdateStock { get; set; }
        public bool UpdateTodoQuantity { get; set; }
        public  DateTime MTime { get; set; }
        public string InWhCode { get; set; }
        public string WorkPoint { get; set; }
        public string OutWhCode { get; set; }
        public List<LANTAVIAAssemVouchs> details { get; set; }
    }

 public class LANTAVIAAssemVouchs
{
    public string Sequence { get; set; }
    /// <summary>
    /// GroupNO and Type are free strings; nothing here checks or links them, so their meaning rests
    /// with whoever fills the line.
    /// </summary>
    public string GroupNO { get; set; }
    public string  Type { get; set; }
    public string InvCode { get; set; }
    public string  WHCode { get; set; }
    public string BatchCode { get; set; }
    public string ProjectCode { get; set; }
    public decimal Quantity { get; set; }
    public decimal Amount { get; set; }
    public string cFree1 { get; set; }
    public string cFree2 { get; set; }
    public string cFree3 { get; set; }
    public string cFree4 { get; set; }
    public string cFree5 { get; set; }
    public string cFree6 { get; set; }
    public string cFree7 { get; set; }
    public string cFree8 { get; set; }
    public string cFree9 { get; set; }
    public string cFree10 { get; set; }
}



    }
