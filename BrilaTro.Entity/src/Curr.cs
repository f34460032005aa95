namespace BrilaTro.Entity
{
    /// <summary>
    /// Current stock query by warehouse. An empty WHCode in the first item queries all warehouses.
    /// </summary>
    public class Curr
    {
        public string WorkPoint;
        public string WHCode;
    }
}
