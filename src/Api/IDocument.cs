namespace Api
{
    // a document of the title editor, as the events hand it on
    public interface IDocument
    {
    }
}
