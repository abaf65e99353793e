/*
 * Base for a binding that wraps one game value and can be released (Open), torn down (Destroyed)
 * and asked whether it is free.
 */
namespace AI.Bot.Packets.Bindings {
    public abstract class Resource<T> {
        public T Value;

        public Resource(T value) {
            Value = value;
        }

        public T GetValue() {
            return Value;
        }

        public abstract void Open();
        public abstract void Destroyed();
        public abstract bool IsFree();
    }
}
