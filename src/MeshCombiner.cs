/*
 * Merges many renderers into one static GameObject that has one submesh per distinct material.
 * Both public methods gather submesh pieces into the static m_submeshes list through AddMesh and
 * AddSubmesh, destroy the source objects, build the combined object, and then ClearData resets the
 * shared static state. Because that state is shared, calls must not overlap. The children of the
 * source objects are unparented, keeping their world position, before the sources are destroyed,
 * so they survive.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MeshCombiner
{
	static List<Submesh> m_submeshes;
	static CombineInstance[] m_combinedInstances;
	static MeshRenderer m_combinedMeshRenderer;
	static MeshFilter m_combinedMeshFilter;
	static GameObject m_combinedObject;

	//FETCH ALL GAMEOBJECTS THAT HAVE MESHFILTER AND MESH RENDERER COMPONENT

	public static void CombineMeshFromArray(Renderer[] _renderers, string _combinedMeshName,
		bool _castShadows, bool _generateCollider, int _layer, Transform _parent)
    {
		m_submeshes = new List<Submesh>();

		for (int i = 0; i < _renderers.Length; i++)
		{
			// When _parent has no MeshRenderer, all of its children are detached, on every loop
			// pass.
			if (_parent != null &&
				!_parent.GetComponent<MeshRenderer>())
			{
                for (int j = _parent.childCount - 1; j >= 0; j--)
                {
					_parent.GetChild(j).SetParent(null, true);
				}
			}

			MeshFilter currentMeshFilter = _renderers[i].GetComponent<MeshFilter>();

			for (int j = _renderers[i].transform.childCount - 1; j >= 0; j--)
            {
				_renderers[i].transform.GetChild(j).SetParent(null, true);
			}

			if (currentMeshFilter.mesh != null)
			{
				// The world matrix bakes each source's position into the combined vertices.
				AddMesh(currentMeshFilter.sharedMesh, _renderers[i].sharedMaterials,
					currentMeshFilter.transform.localToWorldMatrix);
			}

			MonoBehaviour.Destroy(_renderers[i].gameObject);
        }

		CreateCombinedObjectInScene();

		if (_generateCollider)
		{
			MeshCollider meshColl = m_combinedObject.AddComponent<MeshCollider>();
			// ReturnCombinedMesh runs again here, so the collider gets a second, separately built
			// mesh.
			meshColl.sharedMesh = ReturnCombinedMesh();
		}

		m_combinedMeshFilter.mesh.name = _combinedMeshName;
		m_combinedObject.name = _combinedMeshName;

		if (_castShadows == false)
		{
			m_combinedMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}

		if (_parent != null)
		{
			// Reparenting keeps the world position, so the baked vertices stay in place.
			m_combinedObject.transform.SetParent(_parent, true);
		}

		m_combinedObject.layer = _layer;
		ClearData();
	}

    public static void CombineMesh(int _layer, bool _generateCollider, bool _castShadows, string _meshName)
    {
        m_submeshes = new List<Submesh>();
        MeshRenderer[] allMeshes = MonoBehaviour.FindObjectsOfType<MeshRenderer>();

        for (int i = 0; i < allMeshes.Length; i++)
        {
            if (allMeshes[i].gameObject.layer == _layer)
            {
                Transform parentObj = allMeshes[i].transform.parent;

                // A parent holding no renderer is treated as a container: its children are
                // detached and the container is destroyed.
                if (parentObj != null &&
                    !parentObj.GetComponent<MeshRenderer>())
                {
                    for (int j = parentObj.childCount - 1; j >= 0; j--)
                    {
                        parentObj.transform.GetChild(j).SetParent(null, true);
                    }

                    MonoBehaviour.Destroy(parentObj.gameObject);
                }

                MeshFilter currentMeshFilter = allMeshes[i].GetComponent<MeshFilter>();

                if (currentMeshFilter.mesh != null)
                {
                    AddMesh(currentMeshFilter.sharedMesh, allMeshes[i].sharedMaterials,
                        currentMeshFilter.transform.localToWorldMatrix);
                }

                MonoBehaviour.Destroy(allMeshes[i].gameObject);
            }
        }

        CreateCombinedObjectInScene();

        if (_generateCollider)
        {
            MeshCollider meshColl = m_combinedObject.AddComponent<MeshCollider>();
            meshColl.sharedMesh = ReturnCombinedMesh();
        }

        m_combinedMeshFilter.mesh.name = _meshName;
        m_combinedObject.name = _meshName;

        if (_castShadows == false)
        {
            m_combinedMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        m_combinedObject.layer = _layer;
        ClearData();
    }

    /// <summary>
    /// Clearing keeps the combined object in the scene and only drops the references to it.
    /// </summary>
    static void ClearData()
    {
		m_submeshes.Clear();
		m_combinedInstances = null;
		m_combinedMeshRenderer = null;
		m_combinedObject = null;
		m_combinedMeshFilter = null;
    }

	//CREATE THE MESH WHICH SHOULD CONTAIN ALL THOSE COMBINED MESHES

	static void CreateCombinedObjectInScene()
	{
		m_combinedObject = new GameObject();
		m_combinedMeshRenderer = m_combinedObject.AddComponent<MeshRenderer>();
		m_combinedMeshFilter = m_combinedObject.AddComponent<MeshFilter>();
		// The material order matches the submesh order that ReturnCombinedMesh produces.
		m_combinedMeshRenderer.materials = ReturnMaterialArray();
		m_combinedMeshFilter.mesh = ReturnCombinedMesh();
		m_combinedObject.isStatic = true;
		m_combinedMeshRenderer.receiveShadows = true;
	}

	//ADD TO MESH TO LIST OF MESHES TO BE COMBINED

	class Submesh
	{
		public List<CombineInstance> combineInstances;
		public Material material;

		public Submesh(Material _mat)
		{
			material = _mat;
			combineInstances = new List<CombineInstance>();
		}

		public CombineInstance[] ReturnSubmeshes()
		{
			return combineInstances.ToArray();
		}
	}

	/// <summary>
	/// Gathers pieces that use the same material into one Submesh. Pieces with a null material are
	/// dropped.
	/// </summary>
	static void AddSubmesh(Material _material, CombineInstance _combineInstance)
	{
		bool isNewMaterial = true;

		if (_material != null)
		{
			for (int i = 0; i < m_submeshes.Count; i++)
			{
				if (m_submeshes[i].material == _material)
				{
					m_submeshes[i].combineInstances.Add(_combineInstance);
					isNewMaterial = false;
					break;
				}
			}

			if (isNewMaterial)
			{
				Submesh newSubmesh = new Submesh(_material);
				newSubmesh.combineInstances.Add(_combineInstance);
				m_submeshes.Add(newSubmesh);
			}
		}
	}

	static void AddMesh(Mesh _mesh, Material[] _materials, Matrix4x4 _matrix)
	{
		for (int i = 0; i < _mesh.subMeshCount; i++)
		{
			CombineInstance combInst = new CombineInstance();
			combInst.transform = _matrix;
			combInst.mesh = _mesh;
			combInst.subMeshIndex = i;

			// Submeshes beyond the materials array are skipped. A mesh with 3 submeshes but 2
			// materials adds only submeshes 0 and 1.
			if (_materials.Length - 1 >= i)
			{
				AddSubmesh(_materials[i], combInst);
			}
		}
	}

	//RETURN FINAL MESH AND MATERIALS

	static Material[] ReturnMaterialArray()
	{
		Material[] allMats = new Material[m_submeshes.Count];

		for (int i = 0; i < m_submeshes.Count; i++)
		{
			allMats[i] = m_submeshes[i].material;
		}

		return allMats;
	}

	/// <summary>
	/// Works in two passes. First it fuses every piece of each material into one mesh (merged, one
	/// submesh). Then it combines those meshes unmerged, so each keeps its own submesh. Example:
	/// materials A with 2 pieces and B with 1 give a mesh with 2 submeshes, A then B.
	/// </summary>
	static Mesh ReturnCombinedMesh()
	{
		Mesh combinedMesh = new Mesh();
		m_combinedInstances = new CombineInstance[m_submeshes.Count];

		for (int i = 0; i < m_submeshes.Count; i++)
		{
			Mesh combinedSubmesh = new Mesh();
			combinedSubmesh.CombineMeshes(m_submeshes[i].ReturnSubmeshes(), true);

			m_combinedInstances[i].mesh = combinedSubmesh;
			// The transforms were already baked in the first pass, so identity is used here.
			m_combinedInstances[i].transform = Matrix4x4.identity;
		}

		combinedMesh.CombineMeshes(m_combinedInstances, false);
		return combinedMesh;
	}
}
