/*
 * Tracks the most recent collider that entered this object's trigger. On entry the previously
 * tracked object goes to the dehighlight hook before the new one is highlighted and stored, and on
 * exit the leaving object is dehighlighted.
 */
using UnityEngine;

public class TestCollision : MonoBehaviour
{
    private GameObject currentHighlightedObject;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnTriggerEnter(Collider collider)
    {
        if(currentHighlightedObject)
        {
            CallDehighlightOnParent(currentHighlightedObject);
        }
        CallHighlightOnParent(collider.gameObject);
        currentHighlightedObject = collider.gameObject;
    }

    private void OnTriggerExit(Collider other)
    {
        CallDehighlightOnParent(other.gameObject);
    }


    private void CallHighlightOnParent(GameObject currentObject)
    {
    }
    private void CallDehighlightOnParent(GameObject currentObject)
    {
    }
}
