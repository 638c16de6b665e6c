using System;

namespace Api
{
    // what changed a title
    public enum Title3DTitleChangedAction
    {
        Title3DLoad
    }

    // the action and the document it changed
    public class Title3DTitleChangedEventArgs : EventArgs
    {
        public Title3DTitleChangedEventArgs(Title3DTitleChangedAction action, IDocument document)
        {
            Action = action;
            Document = document;
        }

        public Title3DTitleChangedAction Action { get; private set; }
        public IDocument Document { get; private set; }
    }
}
