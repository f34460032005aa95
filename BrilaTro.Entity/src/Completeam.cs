namespace BrilaTro.Entity
{
    /// <summary>
    /// Cumulative completion check for one order line: Prorate is a percentage such as "80%",
    /// InQty the quantity already made and Qty the quantity asked for now.
    /// </summary>
    public class Completeam
    {
        public string WorkPoint;
        public string Type;
        public string DetailID;
        public string Prorate;
        public decimal InQty;
        public decimal Qty;
    }
}
