/*
 * Finds one object of type T on first use and caches it, searching again once that object is
 * destroyed.
 */
using UnityEngine;

public class SceneObject<T> : MonoBehaviour where T : SceneObject<T>
{
    private static T current;

    public static T Current
    {
        get
        {
            if (current == null) { current = FindObjectOfType<T>(); }
            return current;
        }
    }
}
