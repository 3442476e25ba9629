/*
 * Holds a value and a list of callbacks. PostValue replaces the value and calls each callback
 * synchronously on the caller's thread. Control-bound observers marshal onto the control's UI
 * thread, skip controls without a handle, and remove themselves once the control is disposed.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace torvolin.common.toolkit
{
public class ObservableField<T>
{
    public delegate void ControlObserver<in R, in Z>(R control, Z value) where R : Control;

    public delegate void Observer<in R>(R value);

    readonly List<Observer<T>> _observers = new List<Observer<T>>();

    public T Value { get; private set; }

    public ObservableField(T defaultValue)
    {
        Value = defaultValue;
    }

    public void PostValue(T value)
    {
        Value = value;
        // The loop runs over a copy because a control observer may remove itself from _observers
        // during the call.
        new List<Observer<T>>(_observers).ForEach((observer) => { observer(value); });
    }

    public void Observe<R>(R control, ControlObserver<R, T> observer) where R : Control
    {
        Observer<T>? fn = null;
        fn = (T v) =>
        {
            if (control.IsDisposed)
            {
                _observers.Remove(fn!);
                return;
            }

            if (!control.IsHandleCreated) return;
            control.Invoke(new MethodInvoker(() => { observer(control, Value); }));
        };
        _observers.Add(fn);
        observer(control, Value);
    }

    public void ObserveForever(Observer<T> observer)
    {
        _observers.Add(observer);
    }
}
}
