/*
 * Reuses instances per prefab instead of destroying them. Release deactivates an instance and
 * pushes it on its prefab's stack; Get pops the next live one, moves and activates it, or
 * instantiates a new one when none is left.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPool
{
    /// <summary>
    /// These are released instances, kept in one stack for each prefab.
    /// </summary>
    private static readonly Dictionary<GameObject, Stack<GameObject>> released = new Dictionary<GameObject, Stack<GameObject>>();
    /// <summary>
    /// Maps each instance made by Get to its prefab; entries are kept on reuse, so an instance can
    /// be released again.
    /// </summary>
    private static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

    public static GameObject Get(GameObject prefab)
    {
        return Get(prefab, prefab.transform.position, prefab.transform.rotation);
    }

    public static GameObject Get(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        Stack<GameObject> stack;
        if (released.TryGetValue(prefab, out stack))
        {
            while (stack.Count > 0)
            {
                var item = stack.Pop();
                // Entries destroyed while in the pool compare equal to null and are dropped.
                if (item != null)
                {
                    // Only position, rotation and active state are reset on reuse.
                    item.transform.position = position;
                    item.transform.rotation = rotation;
                    item.SetActive(true);
                    return item;
                }
            }
        }

        var instance = Object.Instantiate(prefab, position, rotation);
        prefabOf[instance] = prefab;
        return instance;
    }

    public static void Release(GameObject instance)
    {
        instance.SetActive(false);

        Stack<GameObject> stack;
        // The instance must have come from Get; any other object is missing from prefabOf, and
        // this lookup throws.
        var prefab = prefabOf[instance];
        if (!released.TryGetValue(prefab, out stack))
        {
            stack = new Stack<GameObject>();
            released[prefab] = stack;
        }
        stack.Push(instance);
    }
}
