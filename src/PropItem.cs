/*
 * Prop that may appear in a round, with a spawn chance and a Level-assigned id looked up through
 * PropsSynchronizer.
 */
#region

using UnityEngine;

#endregion

public class PropItem : MonoBehaviour {
    public PropSize size;

    [Range(0.1f, 1f)]
    public float chanceToSpawn = 1f;

    [HideInInspector]
    public int netId;

    #region Static Methods

    public static PropItem FindById(int propItemId) {
        return PropsSynchronizer.Current.FindPropById(propItemId);
    }

    #endregion
}
