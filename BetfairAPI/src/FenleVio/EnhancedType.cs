using System;

namespace FenleVio
{
    /// <summary>
    /// An event with no argument; handlers are called in order on the raising thread.
    /// </summary>
    public class VoidEvent
    {
        public delegate void VoidDelegate();

        public VoidDelegate EventHandlers;

        public void TriggerEvent()
        {
            EventHandlers?.Invoke();
        }
    }

    /// <summary>
    /// An event with one argument; handlers are called in order on the raising thread.
    /// </summary>
    public class VoidEventWithParam<T>
    {
        public delegate void DataChangedDelegate<U>(U data);

        public DataChangedDelegate<T> EventHandlers;

        public void TriggerEvent(T data)
        {
            EventHandlers?.Invoke(data);
        }
    }

    /// <summary>
    /// A value that raises OnChanged when it is set to a different value.
    /// </summary>
    public class EnhancedType<T>
    {
        public readonly VoidEvent OnChanged = new VoidEvent();

        T value;

        public EnhancedType(T initial)
        {
            value = initial;
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (Equals(this.value, value))
                    return;
                this.value = value;
                OnChanged.TriggerEvent();
            }
        }

        public static implicit operator T(EnhancedType<T> e)
        {
            return e.value;
        }

        public static bool operator ==(EnhancedType<T> a, T b)
        {
            return Equals(a.value, b);
        }

        public static bool operator !=(EnhancedType<T> a, T b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return value == null ? "" : value.ToString();
        }
    }

    /// <summary>
    /// The value of a BOOL: read as a bool, or through its own Value as the callers that once held
    /// a nullable do.
    /// </summary>
    public struct BoolValue
    {
        readonly bool value;

        BoolValue(bool value)
        {
            this.value = value;
        }

        public bool Value
        {
            get { return value; }
        }

        public static implicit operator bool(BoolValue b)
        {
            return b.value;
        }

        public static implicit operator BoolValue(bool b)
        {
            return new BoolValue(b);
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }

    public class BOOL : EnhancedType<BoolValue>
    {
        public BOOL(bool initial)
            : base(initial)
        {
        }

        public void Toggle()
        {
            Value = !Value.Value;
        }
    }
}
