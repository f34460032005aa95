namespace BrilaTro.Entity
{
    /// <summary>
    /// Period of the allocation query. StartDate and DueDate are date texts.
    /// </summary>
    public class FT
    {
        public string WorkPoint;
        public string StartDate;
        public string DueDate;
    }
}
