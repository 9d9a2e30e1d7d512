/*
 * Bakes flat face shading into vertex colours, in edit mode as well as play mode. Awake gives the
 * object its own mesh copy and squares each normal, then SetPropertyBlock mixes the side, top and
 * forward colours by those squared components; each setter updates renderProfile and rebakes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RenderedObject : MonoBehaviour {
	[System.Serializable]
	public class RenderProfile {
		public Texture tex;
		public Color color = Color.white;
		public Color topColor = Color.white;
		public Color sideColor = Color.white;
		public Color forwardColor = Color.white;

		public RenderProfile(Color c, Texture t, Color tc, Color sc, Color fc)
		{
			color = c;
			if (t != null) tex = t;
			topColor = tc;
			sideColor = sc;
			forwardColor = fc;
		}
	}

	public RenderProfile renderProfile;

	private MaterialPropertyBlock _propBlock;
	private Renderer _renderer;
	private Mesh _mesh;
	private Color[] colors;
	private Vector3[] normals;

	void Awake()
	{
		_propBlock = new MaterialPropertyBlock();
		_renderer = transform.GetComponent<Renderer>();
		MeshFilter mF = transform.GetComponent<MeshFilter>();
		// Each object colours its own copy of the mesh, so objects sharing a mesh keep their own
		// colours and the mesh asset is left as it is.
		_mesh = Instantiate(mF.sharedMesh);
		mF.sharedMesh = _mesh;
		colors = new Color[_mesh.vertices.Length];
		normals = _mesh.normals;
		for(int i = 0 ; i < normals.Length ; i++) {
			// Squaring makes the components of a unit normal sum to 1, so they act as weights:
			// normal (0.6, 0.8, 0) gives 36% side and 64% top colour, and a downward face gets the
			// top colour just as an upward one does.
			normals[i] = Vector3.Scale(normals[i],normals[i]);
		}
		SetPropertyBlock();
	}

	private void SetPropertyBlock() {
		for(int i = 0 ; i < colors.Length ; i++) {
			// Red, green and blue are each weighted sums; the three-argument Color sets alpha to
			// 1.
			colors[i] = new Color(normals[i].x * (renderProfile.sideColor.r) + normals[i].y * (renderProfile.topColor.r) + normals[i].z * (renderProfile.forwardColor.r), normals[i].x * (renderProfile.sideColor.g) + normals[i].y * (renderProfile.topColor.g) + normals[i].z * (renderProfile.forwardColor.g), normals[i].x * (renderProfile.sideColor.b) + normals[i].y * (renderProfile.topColor.b) + normals[i].z * (renderProfile.forwardColor.b));
		}
		_mesh.colors = colors;
	}

	public void SetColor(Color c)
	{
		Debug.LogError("Set Color Called!");
		renderProfile.color = c;
		for(int i = 0 ; i < colors.Length ; i++) {

		}
		SetPropertyBlock();
	}

	public Color GetColor()
	{
		return renderProfile.color;		
	}

	public void SetShading(Color top, Color side, Color forward)
	{
		renderProfile.topColor = top;
		renderProfile.sideColor = side;
		renderProfile.forwardColor = forward;
		SetPropertyBlock();
	}

	public void SetTexture(Texture t)
	{
		renderProfile.tex = t;
		SetPropertyBlock();
	}

	public Texture GetTexture()
	{
		return renderProfile.tex;
	}

	public void SetRenderProfile(RenderProfile rp)
	{
		// The profile is stored by reference, so later edits to rp show up at the next rebake.
		renderProfile = rp;
		SetPropertyBlock();
	}

	public RenderProfile GetRenderProfile()
	{
		return renderProfile;
	}
}
