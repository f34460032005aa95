namespace BrilaTro.Entity
{
    /// <summary>
    /// Transfer document approved by ID; the same request and per-line results as
    /// LANTAVIAOtherInDoc.
    /// </summary>
    public class LANTAVIATransferDoc : LANTAVIAOtherInDoc
    {
    }
}
