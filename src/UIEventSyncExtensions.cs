/*
 * Extension methods that set a slider value or range, toggle state, dropdown choice or input field text without notifying
 * listeners. Each one swaps in an empty event object around the assignment and puts the original
 * back afterwards.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class UIEventSyncExtensions
{

    /// <summary>
    /// Shared across all calls; nothing here adds listeners to these, so invoking them during the
    /// swap does nothing.
    /// </summary>
    private static Slider.SliderEvent emptySliderEvent = new Slider.SliderEvent();
    private static Toggle.ToggleEvent emptyToggleEvent = new Toggle.ToggleEvent();
    private static InputField.OnChangeEvent emptyInputFieldEvent = new InputField.OnChangeEvent();
    private static Dropdown.DropdownEvent emptyDropdownEvent = new Dropdown.DropdownEvent();

    /// <summary>
    /// Sets the value for sliders without firing broadcasting change events.
    /// </summary>
    public static void SetValue(this Slider instance, float value)
    {
        // Saved so the existing listeners are reattached after the value changes and still respond
        // to later edits.
        Slider.SliderEvent oldEvent = instance.onValueChanged;
        instance.onValueChanged = emptySliderEvent;
        instance.value = value;
        instance.onValueChanged = oldEvent;
    }

    /// <summary>
    /// Sets the range for sliders without firing broadcasting change events (the value is clamped into it).
    /// </summary>
    public static void SetRange(this Slider instance, float minValue, float maxValue)
    {
        Slider.SliderEvent oldEvent = instance.onValueChanged;
        instance.onValueChanged = emptySliderEvent;
        instance.minValue = minValue;
        instance.maxValue = maxValue;
        instance.onValueChanged = oldEvent;
    }

    /// <summary>
    /// Sets the value for toggles without firing broadcasting change events.
    /// </summary>
    public static void SetValue(this Toggle instance, bool value)
    {
        Toggle.ToggleEvent oldEvent = instance.onValueChanged;
        instance.onValueChanged = emptyToggleEvent;
        instance.isOn = value;
        instance.onValueChanged = oldEvent;
    }

    /// <summary>
    /// Sets the value for input fields without firing broadcasting change events.
    /// </summary>
    public static void SetValue(this InputField instance, string value)
    {
        InputField.OnChangeEvent oldEvent = instance.onValueChanged;
        instance.onValueChanged = emptyInputFieldEvent;
        instance.text = value;
        instance.onValueChanged = oldEvent;
    }

    /// <summary>
    /// Sets the value for dropdowns without firing broadcasting change events.
    /// </summary>
    public static void SetValue(this Dropdown instance, int value)
    {
        Dropdown.DropdownEvent oldEvent = instance.onValueChanged;
        instance.onValueChanged = emptyDropdownEvent;
        instance.value = value;
        instance.onValueChanged = oldEvent;
    }
}
