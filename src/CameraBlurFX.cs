using UnityEngine;

// A Scene Effect that uses a blur to momentarily blur the scene.

// Public Functions //
//
// Init
//
// SetBlurTargets(float, float, OnFinish)
//			1st parameter is the initial value of the blur size (Usually its 0).
//			2nd parameter is the target value of the blur size.
//			3rd parameter is action which will be triggered when Blur ends.


public class CameraBlurFX : MonoBehaviour
{
	// Program Variables //
	public const float MAX_BLUR_SIZE = 0.03f;

	public delegate void OnFinish();
	private OnFinish m_onFinishAction;

	public static CameraBlurFX instance;
	private Camera m_camera;
	private Material m_blurMaterial;
	private float blurScaleDelta;
	float blurStart, blurTarget;

	public void Init() {
		// Required Components //
		m_camera = GetComponent<Camera>();
		if (m_camera == null) {
			return;
		}

		// Initialization Conditions //
		m_blurMaterial = Resources.Load<Material>("LoadableObjects/Fx/Files/Blur");
		// The finish action can be null; it is only called when set.
		m_blurMaterial.SetFloat("_BlurSize", blurScaleDelta);
		instance = this;
	}

	public void SetBlurTargets (float _blurStart, float _blurTarget, OnFinish _onfinishAction = null) {
		enabled = true;
		blurStart = _blurStart;
		blurTarget = _blurTarget;
		m_onFinishAction = _onfinishAction;
		blurScaleDelta = 0;
	}

	private void Update () {
		if (m_blurMaterial == null)
		{
			return;
		}

		// Holds at full progress so a finished blur keeps its last size without calling the finish
		// action again.
		if (blurScaleDelta == 1) {
			return;
		}

		// Advances at twice real time, so any blur reaches its target in about half a second
		// regardless of the two sizes.
		blurScaleDelta = Mathf.Clamp01(blurScaleDelta + (Time.deltaTime * 2f));
		float blurSize = Mathf.Lerp(blurStart, blurTarget, blurScaleDelta);
		m_blurMaterial.SetFloat("_BlurSize", blurSize);
		// Exact comparison with 1 is reliable because Clamp01 returns exactly 1 once the sum
		// passes it; a target of 0 also turns the component off.
		if (blurScaleDelta == 1) {
			if (blurTarget == 0) {
				enabled = false;
			}

			if (m_onFinishAction != null) {
				m_onFinishAction();
			}
		}
	}
	
	// Called by the camera to apply the image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		// Don't do anything if resources are not found //
		if (m_blurMaterial == null || m_camera == null)
		{
			return;
		}

		// Blit Image through the blur material //
		Graphics.Blit(source, destination, m_blurMaterial);
	}
}
