/*
 * Stores a name and writes it into the first Text component on this object or its children;
 * GetName returns the stored name.
 */
using UnityEngine;
using UnityEngine.UI;


public class UserEntryController : MonoBehaviour
{
    private string myname = string.Empty;

    public UserEntryController()
    {
    }

    public void SetName(string newName)
    {
        myname = newName;
        var text = (Text)this.gameObject.GetComponentInChildren(typeof(Text));
        text.text = myname;
    }

    public string GetName()
    {
        return myname;
    }
}
