namespace BrilaTro.Entity
{
    /// <summary>
    /// Current stock query by part of the item name or specification. An empty value in the first
    /// item leaves that condition out.
    /// </summary>
    public class Curram
    {
        public string WorkPoint;
        public string INVNAME;
        public string INVSTD;
    }
}
