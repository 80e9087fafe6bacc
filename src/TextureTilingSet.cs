using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;

[ExecuteInEditMode]
#endif
public class TextureTilingSet : MonoBehaviour
{
    [SerializeField] private int materialIndex;
    [SerializeField] private Vector2 multiplier = Vector2.one, offset;
    [SerializeField, Range(0f,360f)] private float hueValue;
    [SerializeField, Range(0f, 2f)] private float lightOpacity;

    Material m_sharedMaterialForGroup;
    Renderer[] m_renderersGroup;

    private void Start()
    {
        SetTilingSettings();

        if (!Application.isEditor)
        {
            Destroy(this);
        }
    }

    private void SetTilingSettings()
    {
        m_renderersGroup = transform.GetComponentsInChildren<Renderer>();
        m_sharedMaterialForGroup = new Material(m_renderersGroup[0].materials[materialIndex]);
        m_sharedMaterialForGroup.name = "GroupMaterial";
        m_sharedMaterialForGroup.SetTextureScale("_MainTex", multiplier);
        m_sharedMaterialForGroup.SetTextureOffset("_MainTex", offset);
        m_sharedMaterialForGroup.SetFloat("_HueWheel", hueValue);
        m_sharedMaterialForGroup.SetFloat("_LightmapStrength", lightOpacity);


        for (int i = 0; i < m_renderersGroup.Length; i++)
        {
            Material[] materials = m_renderersGroup[i].sharedMaterials;
            materials[materialIndex] = m_sharedMaterialForGroup;
            m_renderersGroup[i].sharedMaterials = materials;
        }
    }

    private void OnValidate()
    {
        if (Application.isPlaying)
        {
            if(!Application.isEditor || !Application.isPlaying)
            {
                return;
            }

            if(m_renderersGroup == null)
            {
                return;
            }

            m_sharedMaterialForGroup.SetTextureScale("_MainTex", multiplier);
            m_sharedMaterialForGroup.SetTextureOffset("_MainTex", offset);
            m_sharedMaterialForGroup.SetFloat("_HueWheel", hueValue);
            m_sharedMaterialForGroup.SetFloat("_LightmapStrength", lightOpacity);
                

            for (int i = 0; i < m_renderersGroup.Length; i++)
            {
                Material[] materials = m_renderersGroup[i].sharedMaterials;
                materials[materialIndex] = m_sharedMaterialForGroup;
                m_renderersGroup[i].sharedMaterials = materials;
            }
        }
    }
}
