/*
 * Looks up a movement cost and a footstep sound by terrain name, from a table that Awake builds
 * out of the inspector list and keeps across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainManager : MonoBehaviour
{
    [System.Serializable]
    public class Terrain
    {
        public string name;
        public string sound;
        public float cost = 1;
    }

    private static TerrainManager _instance;
    public Terrain[] terrains = new Terrain[0];

    private Dictionary<string, Terrain> terrainDict;

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);

        terrainDict = new Dictionary<string, Terrain>(terrains.Length);
        for (byte i = 0; i < terrains.Length; i++)
        {
            // Indexer assignment, so a repeated terrain name keeps its last entry.
            terrainDict[terrains[i].name] = terrains[i];
        }
    }
    public static float GetTerrainCost(string terrainName)
    {
        if (_instance != null && _instance.terrainDict != null && _instance.terrainDict.ContainsKey(terrainName))
        {
            return _instance.terrainDict[terrainName].cost;
        }
        // Unknown names, or no instance yet, cost 1.
        return 1;
    }

    public static void DoFootstep(string terrain, Vector3 position, float spatialBlend = 0.5f)
    {
        if (terrain == null) return;
        // Unknown terrains play nothing; a known one plays its sound through SoundManager at the
        // footstep position.
        if (_instance.terrainDict.ContainsKey(terrain))
        {
            SoundManager.PlaySoundAt(_instance.terrainDict[terrain].sound, position, spatialBlend);
        }
    }

    public static void EndLevel(bool destroyMyself)
    {
        // false leaves the manager alive for the next scene.
        if (destroyMyself)
        {
            Destroy(_instance.gameObject);
        }
    }
}
