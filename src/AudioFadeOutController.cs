/*
 * Drives the "Fade Out" parameter of IntroScreen's music event. FadeOut ramps it from 0 to 1 and
 * FadeIn from 1 to 0, each over half a second, because the delta advances at twice real time.
 */
using UnityEngine;

public class AudioFadeOutController : MonoBehaviour
{
    float currentDelta = 0f;
    float target = 0f;
    float start = 0f;
    bool isInTransition = false;

    public void FadeOut()
    {
        start = 0f;
        target = 1f;
        isInTransition = true;
        currentDelta = 0f;
    }   


    public void FadeIn()
    {
        start = 1f;
        target = 0f;
        isInTransition = true;
        currentDelta = 0f;
    }



    // Update is called once per frame
    void Update()
    {
        if(isInTransition)
        {
            // isInTransition is never cleared, so after the ramp the target value keeps being
            // written every frame.
            currentDelta = Mathf.Clamp01(currentDelta + Time.deltaTime * 2f);
            IntroScreen.introMusic.setParameterByName("Fade Out", Mathf.Lerp(start, target, currentDelta));

        }
    }


}
