/*
 * Blinks a red TextMeshPro label while EventManager is reading or parsing, and hides it otherwise.
 */
using UnityEngine;
using TMPro;

public class EventLoadingTextController : MonoBehaviour
{
    float countdown;
    /// <summary>
    /// Alpha starts at 0, so the label is invisible until loading begins.
    /// </summary>
    Color32 redColor = new Color32(255, 0, 0, 0);
    byte nextAlpha = 255;
    float countdownStart = 0.5f;
    TextMeshProUGUI text;
    EventManager eventManager;

    public void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
        text.color = redColor;
        eventManager = EventManager.instance;
    }

    void Update()
    {
        EventState eventState = eventManager.eventState;
        if (eventState == EventState.Reading ||
            eventState == EventState.Parsing)
        {
            countdown -= Time.deltaTime;
            if(countdown <= 0)
            {
                countdown = countdownStart;
                // Blink text
                redColor.a = nextAlpha;
                text.color = redColor;
                // Bitwise NOT flips between 255 and 0, so the alpha alternates every 0.5 s.
                nextAlpha = (byte)~nextAlpha;
            }
        }
        else
        {
            // nextAlpha is 0 only while the text is showing. The text is hidden and the countdown
            // zeroed, so the next load shows it at once.
            if (nextAlpha == 0)
            {
                countdown = 0;
                redColor.a = 0;
                text.color = redColor;
                nextAlpha = 255;
            }
        }
    }
}
