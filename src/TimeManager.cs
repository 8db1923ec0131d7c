/*
 * The event clock. Each loaded event sets the start and end to its earliest and latest time (ns)
 * and starts again from the start. While not paused the current time advances by the frame time
 * times the playback speed, in event ns per second: fine speed × 10^log speed. Past the end the
 * clock holds for hitsOnlyDuration seconds (the "hits only" view), then goes back to the loop
 * start when looping, or else reads and parses the next event. Every change of the current time
 * is announced through OnCurrentTimeUpdated.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour {
	// Inspector
	public float hitsOnlyDuration = 3f; // seconds of "hits only" past the end of the event
	public float maxFinePlaybackSpeed = 2f; // top of the fine speed slider

	public delegate void CurrentTimeUpdatedHandler();
	public event CurrentTimeUpdatedHandler OnCurrentTimeUpdated;

	private float startTime = 0f;
	private float endTime = 0f;
	private float currentTime = 0f;
	private float finePlaybackSpeed = 1f;
	private float logPlaybackSpeed = 0f;
	private bool bPaused = false;
	private bool bLoop = false;
	private float loopStartTime = 0f;
	private float loopEndTime = 0f;
	private bool audioPausedBeforeDisable = false;

	// true from an event's start until it is replaced, while the clock may run
	private bool eventReady = false;
	private float hitsOnlyElapsed = 0f;

	private EventManager eventManager;

	/** single class instance */
	public static TimeManager instance { get; private set; }

	void Awake() {
		instance = this;
	}

	void Start() {
		eventManager = EventManager.instance;
		eventManager.OnEventParsing += EventParsing;
		eventManager.OnEventLoaded += EventLoaded;
	}

	void Update() {
		if (!eventReady || bPaused) {
			return;
		}

		currentTime += Time.deltaTime * GetPlaybackSpeed();

		if (bLoop && loopEndTime < endTime && currentTime > loopEndTime) {
			currentTime = loopStartTime;
		}
		else if (currentTime > endTime) {
			hitsOnlyElapsed += Time.deltaTime;
			if (hitsOnlyElapsed >= hitsOnlyDuration) {
				if (bLoop) {
					currentTime = loopStartTime;
				}
				else {
					// hold the hits only view until the next event is loaded
					eventReady = false;
					eventManager.PreloadNextEvent();
					eventManager.LoadNextEvent();
					return;
				}
			}
		}

		TimeUpdated();
	}

	private void EventParsing() {
		eventReady = false;
	}

	private void EventLoaded() {
		startTime = eventManager.earliestTime;
		endTime = eventManager.latestTime;
		loopStartTime = startTime;
		loopEndTime = endTime;
		eventReady = true;
		SetCurrentTime(startTime);
	}

	private void TimeUpdated() {
		if (currentTime <= endTime) {
			hitsOnlyElapsed = 0f;
		}
		if (OnCurrentTimeUpdated != null) {
			OnCurrentTimeUpdated();
		}
	}

	// Times

	public float GetStartTime() {
		return startTime;
	}

	public float GetEndTime() {
		return endTime;
	}

	public float GetCurrentTime() {
		return currentTime;
	}

	public string GetCurrentTimeString() {
		return currentTime.ToString("N3") + " ns";
	}

	public void SetCurrentTime(float newTime) {
		currentTime = Mathf.Clamp(newTime, startTime, endTime);
		TimeUpdated();
	}

	public void ModifyCurrentTime(float delta) {
		SetCurrentTime(currentTime + delta);
	}

	// Pause

	public bool GetPausedStatus() {
		return bPaused;
	}

	public void TogglePause() {
		bPaused = !bPaused;
	}

	// Playback speed

	public float GetPlaybackSpeed() {
		return finePlaybackSpeed * Mathf.Pow(10f, logPlaybackSpeed);
	}

	public float GetFinePlaybackSpeed() {
		return finePlaybackSpeed;
	}

	public void SetFinePlaybackSpeed(float newSpeed) {
		finePlaybackSpeed = newSpeed;
	}

	public void ModifyFinePlaybackSpeed(float delta) {
		finePlaybackSpeed = Mathf.Clamp(finePlaybackSpeed + delta, 0f, maxFinePlaybackSpeed);
	}

	public float GetLogPlaybackSpeed() {
		return logPlaybackSpeed;
	}

	public void SetLogPlaybackSpeed(float newSpeed) {
		logPlaybackSpeed = newSpeed;
	}

	// Loop

	public bool GetLoopStatus() {
		return bLoop;
	}

	public void SetLoopStatus(bool bOnOff) {
		bLoop = bOnOff;
	}

	public float GetLoopStartTime() {
		return loopStartTime;
	}

	public void SetLoopStartTime(float newVal) {
		loopStartTime = newVal;
	}

	public void SetLoopStartTimeToCurrentTime() {
		loopStartTime = currentTime;
	}

	public float GetLoopEndTime() {
		return loopEndTime;
	}

	public void SetLoopEndTime(float newVal) {
		loopEndTime = newVal;
	}

	public void SetLoopEndTimeToCurrentTime() {
		loopEndTime = currentTime;
	}

	// Audio: the hit sounds go through the AudioListener, which the menu's audio toggle pauses too

	public void EnableAudio() {
		AudioListener.pause = audioPausedBeforeDisable;
	}

	public void DisableAudio() {
		audioPausedBeforeDisable = AudioListener.pause;
		AudioListener.pause = true;
	}
}
