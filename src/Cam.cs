/*
 * Shakes the camera when triggered. When a ghost camera and a shader are both set, it renders the
 * ghost camera into an off-screen texture that a shader material combines with the main image.
 * Without them, OnRenderImage copies the frame through unchanged.
 */
using UnityEngine;

public class Cam : Shaker, Triggerable {

    public float shakeTimer = 0.5f;
    public float shakeRadius = 0.1f;

    public Camera ghostCam;
    public Shader ppGhostShader;
    public Texture2D overlayTexture;

    RenderTexture rendText;

    Material mat;

	// Use this for initialization
	void Start () {
        GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;

        if (ghostCam && ppGhostShader)
        {
            // Sized once, at Start, to the ghost camera's pixel dimensions with a 24-bit depth
            // buffer; it is not resized afterwards.
            rendText = new RenderTexture(ghostCam.pixelWidth, ghostCam.pixelHeight, 24);

            ghostCam.targetTexture = rendText;

            mat = new Material(ppGhostShader);
        }

        myPos = transform.localPosition;
	}

    void Update()
    {
        DoUpdate(this.gameObject, true);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (ghostCam == null || mat == null || ppGhostShader == null)
        {
            Graphics.Blit(source, destination);
            return;
        }


        mat.SetTexture("_GhostTex", rendText);

        Graphics.Blit(source, destination, mat);
    }

    void Triggerable.Trigger(GameObject triggeredBy)
    {
        StartShake(shakeTimer, shakeRadius);
    }


    void Triggerable.Untrigger(GameObject triggeredBy)
    {
    }
}
