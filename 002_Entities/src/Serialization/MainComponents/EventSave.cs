/*
 * Records whether a scene event has fired, plus the elapsed time for timer events, keyed by the
 * event's GameObject name. On load, both values are restored onto the first event with a matching
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using EventManagement.Events;
using JetBrains.Annotations;

namespace Serialization.MainComponents
{
    public class EventSave : IStorable
    {
        [Store, UsedImplicitly] public string Identifier;

        [Store, UsedImplicitly] public bool Triggered;

        [Store, UsedImplicitly] public float ElapsedTime;

        public EventSave()
        {
        }

        public EventSave(Event gameEvent)
        {
            Identifier = gameEvent.gameObject.name;
            Triggered = gameEvent.Triggered;

            // Events that are not TimerEvents leave ElapsedTime at 0.
            var timerEvent = gameEvent as TimerEvent;
            if (timerEvent != null)
            {
                ElapsedTime = timerEvent.ElapsedTime;
            }
        }


        public void OnAwakeSetupGameEvent(IEnumerable<Event> gameEvents)
        {
            var foundGameEvent = gameEvents.FirstOrDefault(e => e.gameObject.name == Identifier);

            if (foundGameEvent != null)
            {
                foundGameEvent.Triggered = Triggered;
            }

            // If no event matched, the cast yields null and both restore steps are skipped; a
            // saved time is applied only when the matched event is a TimerEvent.
            var foundTimerEvent = foundGameEvent as TimerEvent;
            if (foundTimerEvent != null)
            {
                foundTimerEvent.ElapsedTime = ElapsedTime;
            }
        }
    }
}
