using System;

namespace Api
{
    // a source of title changes
    public interface ITitle3DTitleChangedEvent
    {
        event EventHandler<Title3DTitleChangedEventArgs> Title3DTitleChangedEvent;
    }
}
