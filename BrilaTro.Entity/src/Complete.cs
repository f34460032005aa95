namespace BrilaTro.Entity
{
    /// <summary>
    /// Completion query for one order line. Type "生产订单" names a production order line
    /// (DetailID is its MoDId); any other type names an outsourcing order line (MODetailsID).
    /// </summary>
    public class Complete
    {
        public string WorkPoint;
        public string Type;
        public string DetailID;
    }
}
