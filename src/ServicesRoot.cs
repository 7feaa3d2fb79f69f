/*
 * Keeps itself across scene loads and on Start creates one instance of each listed prefab, named
 * "(global) " plus the prefab name.
 */
using UnityEngine;

public class ServicesRoot : MonoBehaviour
{
    [SerializeField] private GameObject[] childPrefabs;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        foreach (var itemPrefab in childPrefabs) {
            var item = Instantiate(itemPrefab);
            item.name = "(global) " + itemPrefab.name;
        }
    }
}
