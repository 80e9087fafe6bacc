using UnityEngine;

/// <summary>
/// Just a dumb spin cube.
/// </summary>
public class SpinCube : MonoBehaviour
{
    public float speed = 10f;	//Define a public variable for our cube's speed

    //Update is called once per frame
    void Update(){
        // Scaling by Time.deltaTime makes speed degrees per second, so the spin rate does not
        // depend on frame rate.
        transform.Rotate (Vector3.up, speed * Time.deltaTime);	//rotates the game object by applying Vector3.up, with a factor of speed, and multiplies the result by Time.deltaTime to compensate for the rate of each update.
    }
}
