/*
 * Keeps a text label showing a slider's value plus a unit. It refreshes on every change and once
 * on enable, and ExecuteInEditMode makes this run in the editor too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SliderWithValue : MonoBehaviour
{
    public Slider slider;
    public Text numberLabel;
    public string unit;
    public byte decimals;

    void OnEnable()
    {
        slider.onValueChanged.AddListener(ChangeValue); 
        ChangeValue(slider.value);
    }

    void OnDisable()
    {
        slider.onValueChanged.RemoveListener(ChangeValue);
    }

    void ChangeValue(float value)
    {
        // Format "n" with decimals 2 turns 1234.5 into "1,234.50" in the current culture.
        numberLabel.text = value.ToString("n"+decimals) + " "+unit;
    }
}
