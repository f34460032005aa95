/*
 * A header record with user, time, work point and department, holding its lines in details as the
 * nested AppVouch.AppVouchs type.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class AppVouch
    {
        public string PRCode;
        public string User;
        public DateTime MTime;
        public string ID;
        public List<AppVouchs> details = new List<AppVouchs>();
        public string WorkPoint;
        public string DepCode;
        public class AppVouchs
        {
            public string Sequence;
            public string InvCode;
          
            public decimal Quantity;
            public decimal Amount;
            public DateTime RequirDate;
            public DateTime ArriveDate;
            public string Currency;
            /// <summary>
            /// Kept as a string, unlike the decimal Quantity and Amount, so any arithmetic on it
            /// needs a parse first.
            /// </summary>
            public string UnitPrice;
        }
    }
}
