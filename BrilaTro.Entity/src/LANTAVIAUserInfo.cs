namespace BrilaTro.Entity
{
    /// <summary>
    /// Person looked up by code: the name written into documents and the person's department.
    /// </summary>
    public class LANTAVIAUserInfo
    {
        public string UserName;
        public string DepCode;
    }
}
