/*
 * Fades a ceiling piece as the camera moves along Z. Every child renderer shares one copied
 * material whose alpha runs from opaque at zMin to clear at zMax, and the piece is hidden once the
 * camera reaches zMax.
 */
using UnityEngine;

public class CeilingObject : MonoBehaviour
{
    [SerializeField] private float distanceToCameraByZAxisMax;
    [SerializeField] private float distanceToCameraByZAxisMin;
    [SerializeField] private GameObject cont;

    private Material opacityMaterial;

    private CameraController gameCamera;

    private float zMax;
    private float zMin;
    private float opacity01;
   
    private bool isInRange;

    private Color32 startingColor;

    private void Start()
    {
        MeshRenderer[] renderers = cont.GetComponentsInChildren<MeshRenderer>();


        // One copied material shared by all renderers lets a single SetColor fade them together.
        opacityMaterial = new Material(renderers[0].material);
        startingColor = opacityMaterial.GetColor("_Color");

        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sharedMaterial = opacityMaterial;
        }

        gameCamera = CameraController.m_instance;

        // The Z limits are fixed offsets from this object's position at Start.
        zMax = transform.position.z + distanceToCameraByZAxisMax;
        zMin = transform.position.z + distanceToCameraByZAxisMin;
    }

    private void Update()
    {
        if(gameCamera == null)
        {
            return;
        }

        isInRange = gameCamera.transform.position.z < zMax && gameCamera.transform.position.z > zMin;

        if (isInRange)
        {
            // With zMin 0, zMax 10 and camera Z 2.5, opacity is 0.75 and alpha 191; below zMin the
            // last alpha is kept.
            opacity01 = Mathf.Clamp01(1 - ((gameCamera.transform.position.z - zMin) / (zMax - zMin)));
            opacityMaterial.SetColor("_Color", new Color32(startingColor.r, startingColor.g, startingColor.b, (byte)((255) * opacity01))); 
        }

        cont.SetActive(gameCamera.transform.position.z < zMax);
    }
}
