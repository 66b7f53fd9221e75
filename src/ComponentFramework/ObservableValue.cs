namespace ComponentFramework;

using System;
using System.Collections.Generic;

/// <summary>
/// A setting that tells its listeners when it changes, and reads as its value.
/// </summary>
public class ObservableValue<T>
{
    T value;

    public ObservableValue(T value) => this.value = value;

    public event Action Changed;

    public T Value
    {
        get => value;
        set
        {
            if (EqualityComparer<T>.Default.Equals(this.value, value))
                return;

            this.value = value;
            Changed?.Invoke();
        }
    }

    public static implicit operator T(ObservableValue<T> observable) => observable.value;

    public override string ToString() => value.ToString();
}
