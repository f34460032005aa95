using System.Collections.Generic;

namespace BrilaTro.Entity
{
    /// <summary>
    /// Sales order header given in full. An empty SOCode takes the next order number; cDefine1 is
    /// a user code and chdefine2 an alias of the header's extended field 2.
    /// </summary>
    public class LANTAVIASalesOrdernew
    {
        public string SOCode;
        public string User;
        public string WorkPoint;
        public string CusCode;
        public string DepCode;
        public string cSTCode;
        public string cPersonCode;
        public string cexch_name;
        public decimal iExchRate;
        public decimal iTaxRate;
        public string cMemo;
        public string cDefine1;
        public string cDefine4;
        public string cDefine10;
        public string chdefine2;
        public List<LANTAVIASalesOrdersnew> details = new List<LANTAVIASalesOrdersnew>();
    }

    /// <summary>
    /// Sales order line. A non-zero iUnitPrice is the price without tax, otherwise iTaxUnitPrice is
    /// the price with tax. dPreDate and dPreMoDate are date texts; an empty one is stored as NULL.
    /// </summary>
    public class LANTAVIASalesOrdersnew
    {
        public int iRowNo;
        public string cInvCode;
        public decimal Quantity;
        public decimal Amount;
        public decimal iUnitPrice;
        public decimal iTaxUnitPrice;
        public decimal iTaxRate;
        public bool bgift;
        public string dPreDate;
        public string dPreMoDate;
        public string cDefine25;
        public string cDefine36;
        public string cbdefine1;
        public string cbdefine2;
        public string cbdefine9;
        public string cbdefine10;
        public string cbdefine11;
        public string cbdefine12;
        public string cbdefine13;
        public string cbdefine14;
        public string cbdefine15;
        public string cbdefine16;
        public string cbdefine17;
        public string cbdefine18;
        public string cbdefine19;
        public string cbdefine20;
        public string cbdefine21;
        public string cbdefine22;
        public string cbdefine23;
        public string cbdefine24;
        public string cbdefine25;
    }
}
