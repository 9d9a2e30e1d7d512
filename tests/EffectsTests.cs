/*
 * Tests rendering and pooling components on their own, without starting a level: vertex colouring,
 * particle emission, the material cache, the example wheel and the object pool. Each test creates
 * objects with Make, sets their public fields, activates them, and then checks the visible
 * results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

// Effects and pools.
public class EffectsTests : World
{
	[Fact]
	public void RenderedObjectColoursVerticesBySquaredNormals()
	{
		Mesh mesh = new Mesh { normals = new[] { new Vector3(0.6f, 0.8f, 0), new Vector3(0, -1, 0), new Vector3(0, 0, 1) } };
		mesh.vertices = new Vector3[3];
		RenderedObject rendered = null;
		Mesh[] meshes = new Mesh[2];
		// Two rocks share the mesh, each with its own forward colour; each colours its own copy.
		for (int i = 0; i < 2; i++) {
			GameObject go = Make("Rock");
			go.AddComponent<MeshRenderer>();
			MeshFilter filter = go.AddComponent<MeshFilter>();
			filter.sharedMesh = mesh;
			rendered = go.AddComponent<RenderedObject>();
			rendered.renderProfile = new RenderedObject.RenderProfile(Color.white, null, new Color(1, 0, 0), new Color(0, 1, 0), new Color(0, 0, 1 - i));
			go.SetActive(true);
			meshes[i] = filter.sharedMesh;
		}
		// The normal (0.6,0.8,0) gives 0.8² = 0.64 of the red profile colour and 0.6² = 0.36 of
		// the green one. The squared parts add to 1.
		Assert.Equal((0.64f, 0.36f, 0f, 1f), ((float)Math.Round(meshes[0].colors[0].r, 4), (float)Math.Round(meshes[0].colors[0].g, 4), meshes[0].colors[0].b, meshes[0].colors[0].a));
		Assert.Equal(new Color(1, 0, 0), meshes[0].colors[1]);
		Assert.Equal((new Color(0, 0, 1), new Color(0, 0, 0)), (meshes[0].colors[2], meshes[1].colors[2]));
		// The shared source mesh itself is expected to stay without colours.
		Assert.Empty(mesh.colors);
		// SetShading on the last rock recolours its own copy, so the z-facing vertex takes the new
		// white.
		rendered.SetShading(new Color(0, 0, 0), new Color(0, 0, 0), new Color(1, 1, 1));
		Assert.Equal(new Color(1, 1, 1), meshes[1].colors[2]);
	}

	[Fact]
	public void PfxManagerEmitsColouredParticlesWhereAsked()
	{
		GameObject go = Make("PFX");
		ParticleSystem ps = go.AddComponent<ParticleSystem>();
		ParticleSystemRenderer rend = go.AddComponent<ParticleSystemRenderer>();
		PFXManager pfx = go.AddComponent<PFXManager>();
		pfx.meshes = new[] { new Mesh(), new Mesh() };
		pfx.MPBMat = new Material(null);
		go.SetActive(true);
		Assert.False(ps.isEmitting);
		Assert.Equal(ParticleSystemSimulationSpace.World, ps.main.simulationSpace);

		// Three particles are emitted at x 1 in white with mesh 0, then two at x 2 in red with
		// mesh 1, which makes five.
		PFXManager.Emit(new Vector3(1, 0, 0), 0, Color.white, null, 3);
		PFXManager.Emit(new Vector3(2, 0, 0), 1, new Color(1, 0, 0), null, 2);
		// The system's transform, renderer mesh and property-block colour follow the last Emit.
		// Each particle keeps its own colour in its custom data, and its position in world space.
		Assert.Equal(new Vector3(2, 0, 0), go.transform.position);
		Assert.Same(pfx.meshes[1], rend.mesh);
		var colors = new List<Vector4>();
		ps.GetCustomParticleData(colors, ParticleSystemCustomData.Custom1);
		Assert.Equal(new[] { 1f, 1f, 1f, 1f, 1f }, colors.ConvertAll(c => c.x));
		Assert.Equal(new[] { 1f, 1f, 1f, 0f, 0f }, colors.ConvertAll(c => c.y));
		var particles = new ParticleSystem.Particle[5];
		ps.GetParticles(particles);
		Assert.Equal((1f, 2f), (particles[0].position.x, particles[4].position.x));
		var block = new MaterialPropertyBlock();
		rend.GetPropertyBlock(block);
		Assert.Equal(new Color(1, 0, 0), block.GetColor("_Color"));
	}

	[Fact]
	public void MaterialFactoryCachesOneMaterialPerShaderUntilDisposed()
	{
		Shader bloom = Host.AddShader("Hidden/Post FX/Bloom");
		var factory = new MaterialFactory();
		// The material is named from the shader and marked DontSave. A second Get for the same
		// name returns the cached instance.
		Material m = factory.Get("Hidden/Post FX/Bloom");
		Assert.Equal(("PostFX - Bloom", HideFlags.DontSave), (m.name, m.hideFlags));
		Assert.Same(bloom, m.shader);
		Assert.Same(m, factory.Get("Hidden/Post FX/Bloom"));
		Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Missing"));
		factory.Dispose();
		// After Dispose, the cached material compares equal to null through Unity's
		// destroyed-object equality, and the next Get builds a new material.
		Assert.True(m == null);
		Assert.NotSame(m, factory.Get("Hidden/Post FX/Bloom"));
	}

	[Fact]
	public void WheelSpinsWithTheArrowKeysAndClampsItsMotionAmount()
	{
		GameObject go = Make("Wheel");
		go.AddComponent<Rigidbody>();
		ExampleWheelController wheel = go.AddComponent<ExampleWheelController>();
		wheel.acceleration = 300;
		wheel.motionVectorRenderer = Make("Blur").AddComponent<MeshRenderer>();
		go.SetActive(true);
		int id = Shader.PropertyToID("_MotionAmount");
		Host.SetKey(KeyCode.UpArrow, true);
		Host.Frames(2);
		// Holding up for two frames is expected to give a motion amount of 0.2. After 30 more
		// frames the spin reaches 100 and the amount sits at its 0.25 clamp. Sixty frames of down
		// then swing it to -0.25.
		Assert.Equal(0.2f, wheel.motionVectorRenderer.material.GetFloat(id), 3);
		Host.Frames(30);
		Assert.Equal(100f, go.GetComponent<Rigidbody>().angularVelocity.magnitude, 3);
		Assert.Equal(0.25f, wheel.motionVectorRenderer.material.GetFloat(id));
		Host.SetKey(KeyCode.UpArrow, false);
		Host.SetKey(KeyCode.DownArrow, true);
		Host.Frames(60);
		Assert.Equal(-0.25f, wheel.motionVectorRenderer.material.GetFloat(id));
	}

	[Fact]
	public void PoolHandsOutEachObjectOnceAndTakesThemBack()
	{
		GameObject prefab = Make("Spark");
		GameObject go = Make("Pools");
		PoolManager pool = go.AddComponent<PoolManager>();
		(pool.objectsInPool, pool.poolSizes) = (new[] { prefab }, new byte[] { 2 });
		go.SetActive(true);
		Assert.Equal(2, go.transform.childCount);
		Assert.False(go.transform.GetChild(0).gameObject.activeSelf);
		GameObject a = PoolManager.GetPooledObject(0), b = PoolManager.GetPooledObject(0);
		Assert.True(a.activeSelf && b.activeSelf && a != b);
		// Once both copies are handed out, the next request returns null, and so does a request to
		// a pool index that does not exist.
		Assert.Null(PoolManager.GetPooledObject(0));
		Assert.Null(PoolManager.GetPooledObject(1));
		PoolManager.ReturnToPool(a);
		Assert.False(a.activeSelf);
		Assert.Same(a, PoolManager.GetPooledObject(0));
		// AddObjectToPool returns the index of the new pool, here 1, which can then hand out
		// objects.
		Assert.Equal(1, PoolManager.AddObjectToPool(prefab, 1));
		Assert.NotNull(PoolManager.GetPooledObject(1));
	}
}
