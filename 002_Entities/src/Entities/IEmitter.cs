/*
 * Emitter hooks: emit, attached to an Emitting component, and removed.
 */
using Entities.Components;

namespace Entities
{
    public interface IEmitter
    {
        void Emit();
        void Attached(Emitting emitting);
        void Removed();
    }
}
