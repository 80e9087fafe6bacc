/*
 * Jitters each direct child's vertical scale every frame by a random amount within ±0.2 of the
 * scale captured in Start; children added after Start are ignored.
 */
using UnityEngine;

public class LaserGrid : MonoBehaviour
{
    Transform[] lasersCont;
    Vector3[] startingScale;
    void Start()
    {
        lasersCont = new Transform[transform.childCount];
        startingScale = new Vector3[transform.childCount];
        for(int _child = 0; _child < lasersCont.Length; _child++)
        {
            lasersCont[_child] = transform.GetChild(_child);
            startingScale[_child] = lasersCont[_child].localScale;
        }
    }

    void Update()
    {
        for(int _child = 0; _child < lasersCont.Length; _child++)
        {
            lasersCont[_child].localScale = startingScale[_child] + Vector3.up * Random.Range(-0.2f, 0.2f);
        }
    }
}
