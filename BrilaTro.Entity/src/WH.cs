namespace BrilaTro.Entity
{
    /// <summary>
    /// Warehouse of backflush lines: the header ID made for it and the count of rows written
    /// under it.
    /// </summary>
    public class WH
    {
        public int ID;
        public string WHCODE;
        public int seq;
    }
}
