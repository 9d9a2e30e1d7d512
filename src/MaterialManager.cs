using UnityEngine;

/// <summary>
/// Only records itself as the instance; it has no other behaviour.
/// </summary>
public class MaterialManager : MonoBehaviour
{
    private static MaterialManager _instance;

    // Start is called before the first frame update
    void Start()
    {
        _instance = this;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
