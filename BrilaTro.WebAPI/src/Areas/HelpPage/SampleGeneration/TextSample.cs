namespace BrilaTro.WebAPI.Areas.HelpPage.SampleGeneration
{
    /// <summary>
    /// A sample shown as plain text, e.g. in place of a binary body.
    /// </summary>
    public class TextSample
    {
        public TextSample(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        /// <summary>
        /// The page writes a sample with ToString, so a text sample shows its text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
