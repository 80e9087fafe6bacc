/*
 * Makes a lamp pulse while it is active. The lamp's second material has its _Saturation and
 * _LightOpacity ramped from 0 to 1 over and over, and a child FX object is toggled with the lamp's
 * state. Deactivating zeroes both values.
 */
using UnityEngine;

public class ConveyorLamp : MonoBehaviour
{
    private const float LAMP_ACTIVE_DELTA = 3f;

    private Material m_lampMaterial;
    private bool lampIsActive;

    private float colorDeltaTime;
    private GameObject m_lampFX;

    private void Start()
    {
        InitLamp();
    }

    private void InitLamp()
    {
        // Needs at least two materials. Index 1 is the lamp surface.
        m_lampMaterial = gameObject.GetComponent<MeshRenderer>().materials[1];
        // Passing true includes inactive children, so an FX object that starts hidden is still
        // found.
        m_lampFX = GetComponentInChildren<Animator>(true).gameObject;
        if (m_lampFX != null)
        {
            SetLampActive(false);
        }
    }

    public void SetLampActive(bool _isActive)
    {
        // Lets SetLampActive work even when it is called before Start.
        if (m_lampFX == null)
        {
            InitLamp();
        }

        m_lampFX.SetActive(_isActive);
        lampIsActive = _isActive;

        if (!_isActive)
        {
            m_lampMaterial.SetFloat("_Saturation", 0.0f);
            m_lampMaterial.SetFloat("_LightOpacity", 0.0f);
        }
    }

    private void Update()
    {
        if (lampIsActive == false)
        {
            return;
        }

        // At 3 per second, a pulse takes about a third of a second. Clamp01 makes the value land
        // exactly on 1, so the equality check below reliably restarts the ramp at 0.
        colorDeltaTime = Mathf.Clamp01(colorDeltaTime + Time.deltaTime * LAMP_ACTIVE_DELTA);

        m_lampMaterial.SetFloat("_Saturation", colorDeltaTime);
        m_lampMaterial.SetFloat("_LightOpacity", colorDeltaTime);

        if (colorDeltaTime == 1)
        {
            colorDeltaTime = 0f;
        }

    }
}
