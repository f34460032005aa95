namespace BrilaTro.Common
{
    /// <summary>
    /// The voucher a stock change belongs to: UpdateCurrentStockCCGC records each stock line in
    /// TableName (IA_ST_UnAccountVouchNN) under the voucher type and business type given here.
    /// </summary>
    public class VouchKey
    {
        public string TableName { get; set; }
        public string cBustypeUN { get; set; }
        public string cVouchTypeUN { get; set; }
        public int ID { get; set; }
        public bool UpdateTodoQuantity { get; set; }
    }
}
