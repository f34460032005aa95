namespace BrilaTro.Entity
{
    /// <summary>
    /// Change of one production order line named by MoDid. An empty cDept, StartDate or DueDate
    /// leaves that value unchanged; the dates are date texts.
    /// </summary>
    public class moh
    {
        public string WorkPoint;
        public string MoDid;
        public string cDept;
        public string StartDate;
        public string DueDate;
    }
}
