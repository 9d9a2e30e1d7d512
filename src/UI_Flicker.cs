using UnityEngine;
using UnityEngine.UI;

public class UI_Flicker : MonoBehaviour
{
    public Image flickeringImage;
    public float alphaMaximum;
    public float alphaMinimum;

    private float nextFlick;

    public float flickerCooldown;

    // Start is called before the first frame update
    void Start()
    {
        nextFlick = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Picks a random black alpha in [alphaMinimum, alphaMaximum] once per cooldown; the timer
        // must go below zero, so the first flick lands on the second frame.
        if(nextFlick < 0) {
            Color tempColor = new Color(0, 0, 0, 0);
            tempColor.a = Random.Range(alphaMinimum, alphaMaximum);
            flickeringImage.color = tempColor;
            nextFlick = flickerCooldown;
        } else nextFlick -= Time.deltaTime;
    }
}
