/*
 * Shows a slider's value with a unit in a label, refreshed on every change and once on enable.
 * Defaults to two decimals.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderWithValue_TimeScale : MonoBehaviour
{
    public Slider slider;
    public Text numberLabel;
    public string unit;
    public byte decimals = 2;

    void OnEnable()
    {
        slider.onValueChanged.AddListener(ChangeValue); 
        ChangeValue(slider.value);
    }

    void OnDisable()
    {
        slider.onValueChanged.RemoveListener(ChangeValue);
    }


    private void Update() {
    }

    void ChangeValue(float value)
    {
        UpdateValue(value);
    }

    void UpdateValue(float value) {

        // With decimals 2 and unit "x", 0.5 shows as "0.50 x".
        numberLabel.text = value.ToString("n"+decimals) + " "+unit;
    }
}
