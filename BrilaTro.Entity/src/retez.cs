namespace BrilaTro.Entity
{
    /// <summary>
    /// Outcome of a check or update: IsSuccess and Mess, with the available and total quantities
    /// of a completion check.
    /// </summary>
    public class retez
    {
        public bool IsSuccess;
        public string Mess;
        public decimal AvailQty;
        public decimal AllQty;
    }
}
