using System;
using System.Collections.Generic;

/// <summary>
/// An observable value: listeners are told before and after the value changes.
/// UI binders find these by field name on a binding context target.
/// </summary>
public class PropertyController<T>
{
    private T m_value;
    private T m_previousValue;

    /// <summary>Raised after the value changed, with the new value</summary>
    public event Action<T> OnValueChanged;

    /// <summary>Raised before the value changes, with the value about to be replaced</summary>
    public event Action<T> OnValueWillChange;

    public PropertyController()
    {
    }

    /// <summary>
    /// The previous value starts equal to the initial value, so RestorePreviousValue before any
    /// change does nothing.
    /// </summary>
    public PropertyController(T value)
    {
        m_value = value;
        m_previousValue = value;
    }

    public T Value
    {
        get { return m_value; }
        set
        {
            // Equal values are ignored and raise no event. SetValueAndForceEvents notifies anyway.
            if (EqualityComparer<T>.Default.Equals(m_value, value))
            {
                return;
            }
            SetValueAndForceEvents(value);
        }
    }

    /// <summary>
    /// The value before the last change
    /// </summary>
    public T PreviousValue
    {
        get { return m_previousValue; }
    }

    /// <summary>
    /// Sets the value and raises the events even if the value does not change.
    /// </summary>
    public void SetValueAndForceEvents(T value)
    {
        // Will-change listeners run while Value still returns the old value. The old value is then
        // saved as previous before the new one is stored.
        OnValueWillChange?.Invoke(m_value);
        m_previousValue = m_value;
        m_value = value;
        OnValueChanged?.Invoke(m_value);
    }

    /// <summary>
    /// Sets back the value it had before the last change.
    /// </summary>
    public void RestorePreviousValue()
    {
        // Goes through Value, so events fire only if the values differ. Afterwards PreviousValue
        // holds the value just replaced, so two calls switch back and forth.
        Value = m_previousValue;
    }

    public void ClearEventListeners()
    {
        OnValueChanged = null;
        OnValueWillChange = null;
    }

    public override string ToString()
    {
        // A null value gives an empty string.
        return m_value == null ? string.Empty : m_value.ToString();
    }
}
