/*
 * Adds GetOrAddComponent, which returns the existing component of type T on the same game object,
 * or adds one and returns it.
 */
using UnityEngine;

public static class MethodExtensionForMonoBehaviourTransform
{

    public static T GetOrAddComponent<T>(this Component child) where T : Component
    {
        T result = child.GetComponent<T>();
        if (result == null)
        {
            result = child.gameObject.AddComponent<T>();
        }
        return result;
    }


}
