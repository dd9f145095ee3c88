using System.Windows.Documents;

namespace norlelio.UI.RichTextBox.Formatters
{
    /// <summary>
    /// Text formatter class.
    /// </summary>
    public interface ITextFormatter
    {
        /// <summary>
        /// Sets the specified document contents.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="text">The text.</param>
        void SetText(FlowDocument document, string text);

        /// <summary>
        /// Gets the text from the document same as from RichTextBox.Text.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        string GetText(FlowDocument document);

    }
}
