namespace BrilaTro.Entity
{
    /// <summary>
    /// Body of every API answer, serialized as {"Success":..,"Message":..,"Data":..}.
    /// </summary>
    public class Result
    {
        public bool Success;
        public string Message;
        public object Data;
    }
}
