/*
 * Emits coloured mesh particle bursts from one shared ParticleSystem. Awake stops it, sets world
 * simulation space and mesh rendering, and applies three directional colours through a
 * MaterialPropertyBlock. Emit then moves the system to the burst position, sets the renderer's
 * mesh, colour and texture, emits, and writes the colour into each new particle's Custom1 data.
 */
using System.Collections.Generic;
using UnityEngine;

public class PFXManager : MonoBehaviour
{
    private static PFXManager _instance;

    public Material MPBMat;
    public Mesh[] meshes;
    public Material[] materials;

    private static ParticleSystem ps;
    private static ParticleSystem.EmitParams emitParams;
    private static ParticleSystemRenderer rend;
    private static MaterialPropertyBlock propBlock;

    public Color topColor = Color.white;
    public Color sideColor = Color.white;
    public Color forwardColor = Color.white;

    void Awake()
    {
        _instance = this;

        ps = GetComponent<ParticleSystem>();
        // Stopped so that particles come only from explicit Emit calls.
        if (ps.isEmitting)
        {
            ps.Stop();
        }

        ParticleSystem.MainModule main = ps.main;

        // World space keeps earlier bursts in place when Emit moves the transform for the next
        // one.
        main.simulationSpace = ParticleSystemSimulationSpace.World;

        rend = ps.GetComponent<ParticleSystemRenderer>();
        rend.renderMode = ParticleSystemRenderMode.Mesh;
        rend.alignment = ParticleSystemRenderSpace.World;
        propBlock = new MaterialPropertyBlock();
        rend.material = MPBMat;

        propBlock.SetColor("_UpColor", topColor);
        propBlock.SetColor("_SideColor", sideColor);
        propBlock.SetColor("_ForwardColor", forwardColor);
        rend.SetPropertyBlock(propBlock);

        rend.receiveShadows = true;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public static void Emit(Vector3 pos, byte meshIndex, Color color, Texture2D tex = null, int count = 20, float size = 0.2f, float time = 1f)
    {
        // emitParams sets no position, so new particles spawn from the system's shape at this
        // transform.
        _instance.transform.position = pos;
        
        emitParams.startSize = size;
        emitParams.startLifetime = time;

        // The mesh and property block belong to the whole renderer, so they also change particles
        // still alive from earlier bursts.
        if (rend)
        {
            propBlock.SetColor("_Color", color);
            if (tex)
            {
                propBlock.SetTexture("_MainTex", tex);
            }
            rend.SetPropertyBlock(propBlock);

            rend.mesh = _instance.meshes[meshIndex];
        }

        int previousCount = ps.particleCount;
        ps.Emit(emitParams, count);

        // GetCustomParticleData fills colors with one entry per live particle, so its indices
        // match particles.
        List<Vector4> colors = new List<Vector4>();
        ps.GetCustomParticleData(colors, ParticleSystemCustomData.Custom1);
        int particleCount = ps.particleCount;
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleCount];
        ps.GetParticles(particles);
        // New particles are the entries after those alive before the burst; this writes the colour
        // into their Custom1 data.
        for (int i = previousCount; i < particles.Length; ++i)
        {
            colors[i] = color;
        }
        ps.SetCustomParticleData(colors, ParticleSystemCustomData.Custom1);
    }
}
