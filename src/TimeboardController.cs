/*
 * Colours a timer label from TimeManager's clock. The label's starting text picks the mode. In
 * time mode it shows the current time, red while paused and green while running, and turns
 * transparent once the time passes the end. In "Hits only" mode the label stays transparent until
 * the end time and then turns yellow.
 */
using UnityEngine;
using TMPro;

public class TimeboardController : MonoBehaviour
{
    TextMeshProUGUI timerText;
    bool isTime;

    Color32 clearColor;
    Color32 redColor;
    Color32 greenColor;
    Color32 yellowColor;

    TimeManager timeManager;


    // Start is called before the first frame update
    void Start()
    {
        clearColor = new Color32(0,0,0,0);
        redColor = new Color32(255,0,0,255);
        greenColor = new Color32(0,255,0,255);
        yellowColor = new Color32(255,255,0,255);

        timeManager = TimeManager.instance;

        timerText = this.GetComponent<TextMeshProUGUI>();

        // Exact ordinal match, so any other starting text selects time mode.
        isTime = !timerText.text.Equals("Hits only", System.StringComparison.Ordinal);

        if (isTime) {
            timerText.enabled = true;
            // The first draw formats the time to three decimals; Update later uses TimeManager's
            // own time string.
            timerText.text = timeManager.GetCurrentTime().ToString("N3");
            timerText.color = timeManager.GetPausedStatus() ? redColor : greenColor;
        }
        else {
            timerText.color = clearColor;
        }
    }


    // Update is called once per frame
    void Update()
    {
        float time = timeManager.GetCurrentTime();

        if (isTime) {

            if (time <= timeManager.GetEndTime()) {
                timerText.text = timeManager.GetCurrentTimeString();
                timerText.color = timeManager.GetPausedStatus() ? redColor : greenColor;
            }
            else {
                timerText.color = clearColor;
            }
        }
        else {

            if (time <= timeManager.GetEndTime()) {
                timerText.color = clearColor;
            }
            else {
                timerText.color = yellowColor;
            }
        }
    }
}
