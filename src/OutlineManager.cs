/*
 * Attaches one outline per GameObject: Init adds this component and an OutlineEffector beside the
 * renderer and enables the outline, and the other methods forward to that effector.
 */
using UnityEngine;

public class OutlineManager : MonoBehaviour 
{
	public const float OUTLINE_WIDTH = 4.0f;

	OutlineEffector outline;
	Renderer m_renderer;

	OutlineManager m_thisOutlineEffect;

	public static OutlineManager Init (Renderer _renderer, bool _alwaysAvailable = false) {
		GameObject m_gameObject = _renderer.gameObject;
		OutlineManager newEffect;
		// Returns null when the object already has a manager, so a second Init creates nothing.
		if (m_gameObject.GetComponent<OutlineManager>() == null) {
			newEffect = m_gameObject.AddComponent<OutlineManager>();
			newEffect.m_renderer = _renderer;
			newEffect.m_thisOutlineEffect = newEffect;
			newEffect.SetOutline(_alwaysAvailable);
		} else {
			return null;
		}

		return newEffect;
	}

	public void SetOutline(bool _alwaysAvailable) {
		// If an OutlineEffector already exists, outline stays unset and EnableOutline is not
		// called.
		if (m_renderer.GetComponent<OutlineEffector>() == null) { 
			outline = m_renderer.gameObject.AddComponent<OutlineEffector>();
		}

		if (outline != null) {
			outline.EnableOutline(m_renderer, _alwaysAvailable);
			outline.ChangeOutlineWidth(0);
		}
	}

	public void SetOutlineColor(Color32 _col) {
		outline.SetCustomColor(_col);
	}

	public void SetOutlineWidth(float _width) {
		outline.ChangeOutlineWidth(_width );
	}

	public void SetCustomOutlineQueue(int _queue) { 
		outline.SetCustomQueue(_queue);
	}

	public void RemoveOutline() { 
		outline.DestroyOutline();
		// Destroys only this manager; the OutlineEffector component stays on the object.
		Destroy(m_thisOutlineEffect);
	}
}
