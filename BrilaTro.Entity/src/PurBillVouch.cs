/*
 * A header with vendor, bill, contact, bank and department fields, holding PurBillVouchs lines in
 * details. Every value is a string, dates, tax rate and quantity included, and details has no
 * initializer, so it is null until a caller assigns a list.
 */
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class PurBillVouch
    {
        public string WorkPoint;
        public string cPBVBillType;
        public string cPBVCode;
        public string dPBVDate;
        public string cVenCode;
        public string iPBVTaxRate;
        public string cPBVMaker;
        public string cContactCode;
        public string MUSER;
        public string SubjectCode;
        public string dVouDate;
        public string cVenBank;
        public string cVenAccount;
       
        public string VenPayCond;
        public string DepCode;
        public string cContactName;
        public List<PurBillVouchs> details;
    }

    public class PurBillVouchs
    {
        public string WorkPoint;
        public string cInvCode;
      
        public string iPBVQuantity;
        public string ReturnDocID;
        public string ReturnDocLineID;
        public string Year;
        public string Month;
    }
}
