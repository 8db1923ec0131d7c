/*
 * Ties one particle-type toggle in the menu to InterfaceManager: when the toggle changes, the type
 * named by the item's label has its particles and path lines shown or hidden together.
 */
using UnityEngine;



public class MenuParticleTypeSelectionItemController : MonoBehaviour {
	/* ================================================================================================================ *\
	| * Properties                                                                                                       * |
	\* ================================================================================================================ */

	public UnityEngine.UI.Toggle myToggle;
	private UnityEngine.UI.Text myText;
	private InterfaceManager interfaceManager;


	/* ================================================================================================================ *\
	| * Functions (Public)                                                                                              * |
	\* ================================================================================================================ */

	/**
	 * Called on the frame when a script is enabled just before any of the Update methods are called the first time.
	 * 
	 * @see https://docs.unity3d.com/ScriptReference/Start.html
	 */
	void Start () {
		interfaceManager = InterfaceManager.instance;
		// The label is the first Text found under the toggle's parent, and its text must equal a
		// particle type name known to the event manager.
		myText = myToggle.transform.parent.GetComponentInChildren<UnityEngine.UI.Text>();

		// Registered in Start, so the InterfaceManager instance set in its Awake is available.
		myToggle.onValueChanged.AddListener (SetParticleDisplayStateByType);
	}

	public void SetParticleDisplayStateByType(bool bStateOnOff) {
		// Reads the label at change time, so a relabelled item controls its new type.
		string particleType = myText.text;

		// Both calls are ignored until an event is loaded, leaving the toggle's state out of step
		// with the display.
		interfaceManager.SetParticleDisplayStateByType( particleType, bStateOnOff );
		interfaceManager.SetPathLinesDisplayStateByType( particleType, bStateOnOff );
	}
}
