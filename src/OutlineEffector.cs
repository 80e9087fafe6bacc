/*
 * Draws an outline around a renderer's meshes by appending two material copies, a mask and a fill,
 * to the renderer and tuning their depth tests and render queues. EnableOutline must run first: it
 * creates the materials, averages normals for each distinct mesh under this object and writes them
 * into UV channel 3 of the shared meshes. ChangeOutlineWidth, SetCustomColor and SetCustomQueue
 * then adjust those materials, and DestroyOutline takes them off the renderer again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[DisallowMultipleComponent]
public class OutlineEffector : MonoBehaviour {
	/// <summary>
	/// Shared by every instance; a mesh listed here already has its UV channel 3 written, so later
	/// outlines skip it instead of rewriting the shared asset.
	/// </summary>
	private static HashSet<Mesh> m_registeredMeshes = new HashSet<Mesh>();

	[SerializeField] private Color m_outlineColor = Color.white;

	[System.Serializable]
	class ListVector3 {
		public List<Vector3> data;
	}
	
	List<Mesh> m_bakeKeys = new List<Mesh>();
	List<ListVector3> m_bakeValues = new List<ListVector3>();

	private float currentWidth;

	private bool isEnabled;
	private bool alwaysAvailable;

	public void EnableOutline(Renderer _renderer, bool _alwaysAvailable) {
		isEnabled = true;
		m_renderer = _renderer;
		alwaysAvailable = _alwaysAvailable;
		// Instantiated copies, so colour, width and queue changes here leave the loaded assets and
		// other outlined objects untouched.
		m_outlineMaskMaterial = Instantiate(UnityEngine.Resources.Load<Material>("OutlineMats/OutlineMask")) as Material;
		m_outlineFillMaterial = Instantiate(UnityEngine.Resources.Load<Material>("OutlineMats/Outline")) as Material;
		m_outlineFillMaterial.SetColor("_OutlineColor", m_outlineColor);

		if (_alwaysAvailable) {
			m_outlineMaskMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Less);	
			m_outlineFillMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Greater);
			m_outlineMaskMaterial.renderQueue = 2002;
		} else {
			m_outlineFillMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.LessEqual);
			m_outlineFillMaterial.renderQueue = 3002;
			m_outlineMaskMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.GreaterEqual);
			m_outlineMaskMaterial.renderQueue = 2000;

		}

		var materials = m_renderer.sharedMaterials.ToList();
		m_meshFilters = GetComponentsInChildren<MeshFilter>();

		materials.Add(m_outlineMaskMaterial);
		materials.Add(m_outlineFillMaterial);

		// Materials beyond the mesh's submesh count make Unity draw the last submesh again with
		// each extra one.
		m_renderer.materials = materials.ToArray();
		Bake();
		LoadSmoothNormals();
	}

	public void SetCustomQueue(int _queue) {
		// The mask stays one queue below the fill so it draws first; for example 3000 gives mask
		// 2999 and fill 3000.
		m_outlineFillMaterial.renderQueue = _queue;
		m_outlineMaskMaterial.renderQueue = _queue - 1;
	}

	public void DestroyOutline() {
		var materials = m_renderer.sharedMaterials.ToList();

		materials.Remove(m_outlineMaskMaterial);
		materials.Remove(m_outlineFillMaterial);
		m_renderer.materials = materials.ToArray();

		Destroy(m_outlineMaskMaterial);
		Destroy(m_outlineFillMaterial);
	}

	public void SetCustomColor(Color32 _color) {
		m_outlineFillMaterial.SetColor("_OutlineColor", _color);
	}

	private Renderer m_renderer;
	private Material m_outlineMaskMaterial;
	private Material m_outlineFillMaterial;
	private MeshFilter[] m_meshFilters;
	
	private void Bake()
	{
		// Generate smoothed normals for each mesh

		var bakedMeshes = new HashSet<Mesh>();

		foreach (var meshFilter in m_meshFilters)
		{
			// Skip if smooth normals have already been adopted
			if (!bakedMeshes.Add(meshFilter.sharedMesh))
			{
				continue;
			}
			
			// Serialize smooth normals
			var smoothNormals = SmoothNormals(meshFilter.sharedMesh);
			
			m_bakeKeys.Add(meshFilter.sharedMesh);
			m_bakeValues.Add(new ListVector3() { data = smoothNormals });
		}
		
	}


	private void LoadSmoothNormals()
	{
		// Retrieve or generate smooth normals

		foreach (var meshFilter in m_meshFilters)
		{
			// Skip if smooth normals have already been adopted
			if (!m_registeredMeshes.Add(meshFilter.sharedMesh))
			{
				continue;
			}

			// Retrieve or generate smooth normals
			var index = m_bakeKeys.IndexOf(meshFilter.sharedMesh);
			var smoothNormals = (index >= 0) ? m_bakeValues[index].data : SmoothNormals(meshFilter.sharedMesh);

			// Store smooth normals in UV3
			meshFilter.sharedMesh.SetUVs(3, smoothNormals);
		}

		// Clear UV3 on skinned mesh renderers
		foreach (var skinnedMeshRenderer in GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			// Unregistered skinned meshes get channel 3 filled with zero vectors, one per vertex,
			// and are registered so this happens once.
			if (m_registeredMeshes.Add(skinnedMeshRenderer.sharedMesh))
			{
				skinnedMeshRenderer.sharedMesh.uv4 = new Vector2[skinnedMeshRenderer.sharedMesh.vertexCount];
			}
		}
	}

	/// <summary>
	/// Groups vertices by exact position and gives every vertex in a group the normalized sum of
	/// the group's normals; three coincident vertices with normals (1,0,0), (0,1,0) and (0,0,1) all
	/// get about (0.577, 0.577, 0.577). Vertices with a unique position keep their own normal.
	/// </summary>
	List<Vector3> SmoothNormals(Mesh _mesh) {
		// Group vertices by location
		var groups = _mesh.vertices.Select((vertex, index) => new KeyValuePair<Vector3, int>(vertex, index)).GroupBy(pair => pair.Key);

		// Copy normals to a new list
		var smoothNormals = new List<Vector3>(_mesh.normals);

		// Average normals for grouped vertices
		foreach (var group in groups) {
			// Skip single vertices
			if (group.Count() == 1)
			{
				continue;
			}

			// Calculate the average normal
			var smoothNormal = Vector3.zero;

			foreach (var pair in group)
			{
				smoothNormal += _mesh.normals[pair.Value];
			}

			smoothNormal.Normalize();

			// Assign smooth normal to each vertex
			foreach (var pair in group)
			{
				smoothNormals[pair.Value] = smoothNormal;
			}
		}

		return smoothNormals;
	}

	public void ChangeOutlineWidth(float _width) {
		if (isEnabled) { 
			// currentWidth starts at zero, so a first call with 0 returns here without touching
			// the materials.
			if (currentWidth == _width) {
				return;
			}

			currentWidth = _width;

			m_outlineFillMaterial.SetFloat("_OutlineWidth",  _width);
			// Only always-available outlines change queue and depth test with width: nonzero puts
			// both at Greater in queues 2004 and 2006, zero puts both in 2002 with the mask at
			// LessEqual.
			if (alwaysAvailable) { 
				if (_width != 0) {
					m_outlineFillMaterial.renderQueue = 2006;
					m_outlineMaskMaterial.renderQueue = 2004;

					m_outlineFillMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Greater);
					m_outlineMaskMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Greater);
				} else {
					m_outlineFillMaterial.renderQueue = m_outlineMaskMaterial.renderQueue = 2002;

					m_outlineFillMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Greater);
					m_outlineMaskMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.LessEqual);
				}
			}
		}
	}
}
