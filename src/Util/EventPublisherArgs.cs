/*
 * Event arguments that carry a single string payload to event subscribers.
 */
using System;

namespace BravaVex.Util
{
    class EventPublisherArgs : EventArgs
    {
        public string myEventData;
        public EventPublisherArgs(string myEventData)
        {
            this.myEventData = myEventData;
        }
    }

}
