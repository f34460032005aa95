namespace BrilaTro.WebAPI.Areas.HelpPage.SampleGeneration
{
    /// <summary>
    /// Tells whether a sample is for the request body or the response body.
    /// </summary>
    public enum SampleDirection
    {
        Request = 0,
        Response
    }
}
