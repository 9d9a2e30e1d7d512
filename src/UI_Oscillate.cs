using UnityEngine;
using UnityEngine.UI;

public class UI_Oscillate : MonoBehaviour
{
    public RectTransform oscillatingImage;
    public float maximumDiameter;
    public float minimumDiameter;

    private float tempDiameter;

    private float nextOscillate;

    public float oscillateCooldown;

    // Start is called before the first frame update
    void Start()
    {
        nextOscillate = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Random uniform scale once per cooldown; x and y take the same value so the shape keeps
        // its aspect, and z stays 1.
        if(nextOscillate < 0) {
            tempDiameter = Random.Range(minimumDiameter, maximumDiameter);
            oscillatingImage.localScale = new Vector3(tempDiameter, tempDiameter, 1f);
            nextOscillate = oscillateCooldown;
        } else nextOscillate -= Time.deltaTime;
    }
}
