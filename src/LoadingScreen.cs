/*
 * Runs the loading scene. SceneLoad stops and releases the tracked FMOD sound instances, switches
 * to the "Loading" scene and records the build index to load next. The loading screen then waits
 * at least two seconds before loading that index asynchronously. Meanwhile a ring of child
 * transforms under pointsCont moves like a conveyor, each graphic sliding into the next point's
 * pose and snapping back, while a dots label cycles from empty to three dots.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using FMOD.Studio;
using TMPro;


public class LoadingScreen : MonoBehaviour {
    private const float CONVEYER_SPEED = 5.5f;
    private const float MIN_LOAD_TIME = 2;
    private const string LOADING_SCENE_NAME = "Loading";

    /// <summary>
    /// A precomputed pair of poses for one conveyor graphic; UpdatePos places the target between
    /// them by a 0 to 1 fraction.
    /// </summary>
    struct ConveyerPointGraphic {
        public Transform target;
        public Vector3 startPos;
        public Vector3 endPos;
        public Quaternion startEuler;
        public Quaternion endEuler;

        public void UpdatePos(float _delta01) {
            target.position = Vector3.Lerp(startPos, endPos, _delta01);
            target.rotation = Quaternion.Lerp(startEuler, endEuler, _delta01);
        }
    }

    [SerializeField]
    private Transform pointsCont;
    [SerializeField]
    private TextMeshProUGUI loadingText;

    [SerializeField]
    private TextMeshProUGUI dots;

    private ConveyerPointGraphic[] points;

    /// <summary>
    /// Static so the build index chosen before the scene switch is still there for the loading
    /// scene's instance.
    /// </summary>
    private static int sceneToLoad;
    private bool startedLoading;
    private float deltaTime;
    private float dotsTime;
    private int dotsCount;
    private float loadingTime;

    private void OnEnable() {
        // The label is upper-cased and given the font asset GameSettings reports as current.
        loadingText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LOADING)[0].ToUpper();

        loadingText.font = GameSettings.GetCurrentFontAsset();
        loadingText.UpdateFontAsset();
        // Child i drives the graphic on child i+1, moving it from child i's pose to its own, and
        // the last child wraps to child 0; with children A, B, C, B goes A→B, C goes B→C and A
        // goes C→A. Poses are captured here, when the screen is enabled.
        points = new ConveyerPointGraphic[pointsCont.childCount];
        for (int i = 0; i < points.Length; i++) {
            Transform next;

            Transform current = pointsCont.GetChild(i);
            if (i == points.Length - 1) {
                next = pointsCont.GetChild(0);
            }
            else {
                next = pointsCont.GetChild(i + 1);
            }

            points[i] = new ConveyerPointGraphic();
            points[i].target = next;
            points[i].startEuler = current.rotation;
            points[i].startPos = current.transform.position;
            points[i].endPos = next.position;
            points[i].endEuler = next.rotation;
        }
    }

    /// <summary>
    /// Use to load a level, set the scene to load and stops the music played
    /// </summary>
    /// <param name="_sceneToLoad"></param>
    public static void SceneLoad(int _sceneToLoad) {
        // Sounds are stopped only when the GameManager list exists; spring tension instances are
        // released only if valid, and both lists are emptied afterwards.
        if (GameManager.soundEventInstances != null) {
            // Stops any music that is being played in this scene before loading the next one
            for (int i = 0; i < GameManager.soundEventInstances.Count; i++) {
                GameManager.soundEventInstances[i].stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                GameManager.soundEventInstances[i].release();
            }

            if (ConveyorSpring.springTensionInstance != null) {
                for (int i = 0; i < ConveyorSpring.springTensionInstance.Count; i++) {
                    if (ConveyorSpring.springTensionInstance[i].isValid()) {
                        ConveyorSpring.springTensionInstance[i].release();

                    }
                }
                ConveyorSpring.springTensionInstance.Clear();
            }

            GameManager.soundEventInstances.Clear();
        }

        GameManager.CoffeeDrank = false;
        SceneManager.LoadScene(LOADING_SCENE_NAME);
        // Unity carries out LoadScene in a later frame, so this assignment still comes before the
        // loading scene's first Update.
        sceneToLoad = _sceneToLoad;
    }

    private void Update() {
        //  Each level load should be a minimum of 2 seconds so people dont think its stuck
        if (startedLoading == false) {
            // The clamp makes loadingTime land exactly on 2, so the equality test fires, and
            // startedLoading then blocks any further async loads.
            loadingTime = Mathf.Clamp(loadingTime + Time.deltaTime, 0, MIN_LOAD_TIME);
            if (loadingTime == MIN_LOAD_TIME) {
                startedLoading = true;
                SceneManager.LoadSceneAsync(sceneToLoad);
            }
        }

        // At speed 5.5 a conveyor step lasts about 0.18 s, after which every graphic snaps back
        // and repeats; the dots advance every 0.5 s.
        deltaTime = Mathf.Clamp01(deltaTime + Time.deltaTime * CONVEYER_SPEED);
        dotsTime = Mathf.Clamp01(dotsTime + Time.deltaTime * 2f);

        for (int i = 0; i < points.Length; i++) {
            points[i].UpdatePos(deltaTime);
        }

        if (deltaTime == 1) {
            deltaTime = 0;
        }

        if (dotsTime == 1) {
            dotsTime = 0;
            dotsCount++;
            // The dots go 1, 2, 3, then clear on the fourth step, so a full cycle takes 2 s.
            if (dotsCount > 3) {
                dotsCount = 0;
                dots.text = "";
            }
            else {
                dots.text += ".";
            }
        }
    }
}
