/*
 * Keeps a list of event types and looks them up by numeric ID; the options base class creates and
 * fills instances through the two overrides.
 */
using System;
using System.Collections.Generic;
using FenleVio;
using FenleVio.CoreDataTypes;
using FenleVio.Options;
using BetfairAPI;

namespace MarketMapper
{
    public class CombinedHierarchy : ObjectOptions<CombinedHierarchy>
    {
        public List<CH_EventType> EventTypes = new List<CH_EventType>();

        protected override CombinedHierarchy NewObjectOptions()
        {
            return new CombinedHierarchy();
        }

        protected override void SetObject(Object obj)
        {
            var ch = obj as CombinedHierarchy;
            // Assigns the same list reference rather than a copy, so both instances then share one
            // list.
            EventTypes = ch.EventTypes;
        }

        public CH_EventType getEventType(long eventTypeID)
        {
            // Returns the first match, or null when no event type has that ID.
            return EventTypes.Find(p => p.EventTypeID == eventTypeID);
        }
    }
}
