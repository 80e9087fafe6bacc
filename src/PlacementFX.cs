/*
 * Colours a placement marker. Init hides the object, gives the first child's renderer the same
 * material as the mesh and sets the deselected colour. SetPlacementSelection then picks the
 * selected, obstructed or deselected colour, and SetPlacementFXActive shows or hides the object.
 * Init must run before the other calls.
 */
using UnityEngine;

public class PlacementFX : MonoBehaviour
{
    Color32 SELECTED_COLOR = new Color32(255, 210, 009, 255);
    /// <summary>
    /// An alpha of 100 out of 255 makes this colour partly transparent; the other two colours are
    /// opaque.
    /// </summary>
    Color32 DESELECTED_COLOR = new Color32(245, 253, 255, 100);
    Color32 OBSTRUCTED_COLOR = new Color32(255, 042, 009, 255);

    MeshRenderer m_renderer;
    Renderer m_particleSystemRenderer;

    public void Init()
    {
        gameObject.SetActive(false);
        // assign mesh renderer
        m_renderer = gameObject.GetComponent<MeshRenderer>();
        m_particleSystemRenderer = transform.GetChild(0).GetComponent<Renderer>();
        // The particle renderer now shares the mesh renderer's material instance, so later colour
        // changes tint both.
        m_particleSystemRenderer.material = m_renderer.material;
        m_renderer.material.color = DESELECTED_COLOR;
    }
    public void SetPlacementSelection(bool isSelected, bool _isObstructed)
    {
        if (isSelected)
        {
            if(_isObstructed)
            {
                m_renderer.material.color = OBSTRUCTED_COLOR;
            }
            else
            {
                m_renderer.material.color = SELECTED_COLOR;
            }
        }
        else
        {
            m_renderer.material.color = DESELECTED_COLOR;
        }
    }
    
    public void SetPlacementFXActive(bool state = true)
    {
        gameObject.SetActive(state);
    }
}
