using UnityEngine;

public class AssetManager : MonoBehaviour {

    private static AssetManager _instance;

	// Use this for initialization
	void Start () {
        // The last instance to start holds the static reference.
        _instance = this;
	}

	// Update is called once per frame
	void Update () {

	}
}
