// Stand-in for Cartoon FX's pool (CFX_SpawnSystem): plain per-template pooling of instantiated copies; not Cartoon FX's code.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Hands out copies of a template, reusing inactive ones and making new ones when all are in use.</summary>
public class CFX_SpawnSystem
{
    private static readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

    static CFX_SpawnSystem()
    {
        Engine.OnReset += pools.Clear;
    }

    public static GameObject GetNextObject(GameObject template, bool activateObject = true)
    {
        if (!pools.TryGetValue(template, out var pool))
        {
            pool = new List<GameObject>();
            pools[template] = pool;
        }
        pool.RemoveAll(copy => copy == null);
        GameObject instance = pool.Find(copy => !copy.activeSelf);
        if (instance == null)
        {
            instance = Object.Instantiate(template);
            pool.Add(instance);
        }
        if (activateObject)
        {
            instance.SetActive(true);
        }
        return instance;
    }
}
