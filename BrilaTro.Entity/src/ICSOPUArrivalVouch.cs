/*
 * A header with vendor, department, work point and two document codes, holding ICSOPUArrivalVouchs
 * lines in Vouchs, which starts empty. It has the same layout as ICSPUArrivalVouch, except that
 * the code and line ID are ODNCode and ODNDetailID and the lines have no LogIds.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class ICSOPUArrivalVouch
    {
        public string RJTCode;
        public string User;
        public DateTime MTime;
        public string VenCode;
        public string DepCode;
        public string WorkPoint;
        public string ODNCode;
        public string ID;
        public List<ICSOPUArrivalVouchs> Vouchs = new List<ICSOPUArrivalVouchs>();
    }

    public class ICSOPUArrivalVouchs
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string Currency;
        /// <summary>
        /// UnitPrice is not derived from Amount and Quantity here; all three are stored as given.
        /// </summary>
        public decimal UnitPrice;

        public string ODNDetailID;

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
