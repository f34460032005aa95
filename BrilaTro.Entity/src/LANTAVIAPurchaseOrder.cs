/*
 * A header with vendor, department, work point, two document codes and an ID, holding
 * LANTAVIAPurchaseOrders lines in details, which starts empty; each line links to a source line by
 * PRDetailID. ICSPOTest is a separate flat record of a lot number, two double quantities, a cause,
 * user and time.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAPurchaseOrder
    {
        public string POCode;
        public string User;
        public DateTime MTime;
        public string WorkPoint;
        public string VenCode;
        public string DepCode;
        public string PRCode;
        public string ID;
        public List<LANTAVIAPurchaseOrders> details = new List<LANTAVIAPurchaseOrders>();
    }
    public class LANTAVIAPurchaseOrders
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public DateTime ArriveDate;
        public string Currency;
        public decimal UnitPrice;
        public string PRDetailID;

    }
    public class ICSPOTest
    {
        public string LotNO;
        public double YLOTQTY;
        public double NLOTQTY;
        public string BadCause;
        public string User;
        public DateTime MTime;
    }
    }
