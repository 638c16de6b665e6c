namespace Api
{
    // raised when the document or its undo/redo lists change
    public delegate void DocumentChangedEventHandler();
}
