/*
 * A pooled bomb. SetActive drops the dynamite; Update then waits until it stops falling, grows a
 * marker during an appear phase, and fills a radial countdown. It then explodes, kills players
 * within two units and hands itself back to TimerBombManager through onExplode. Outside the IDLE
 * level state the dynamite is frozen as kinematic and nothing advances.
 */
using UnityEngine;
using UnityEngine.UI;
using FMOD.Studio;

public class TimerBomb : MonoBehaviour
{
    //------------------------------ DELEGAGES ------------------------------//
    public delegate void OnExplode();

    //------------------------------ CONST FIELDS ------------------------------//
    private const string BOMB_SOUND = "heavyItemHit";

    //------------------------------ SF FIELDS ------------------------------//
    [SerializeField]
    Image fillImage, radialImage;

    [SerializeField]
    ParticleSystem explosion;

    [SerializeField]
    AnimationCurve explosionAppearCurve;

    [SerializeField]
    Rigidbody dynamite;

    //------------------------------ NF FIELDS ------------------------------//
    float detonationDelta;
    OnExplode onExplode;
    bool isActive;
    bool dynamiteFellDown;
    bool isOnAppearDelta;

    TimerBombManager manager;

    private void Start()
    {
        // Assigned in Start, so the callback uses whichever manager SetManager stored before the
        // bomb was first enabled.
        onExplode = () => manager.AddToPool(this);
    }

    public void SetManager(TimerBombManager _manager)
    {
        manager = _manager;
    }

    public void SetActive()
    {
        isActive = true;
        isOnAppearDelta = true;
        dynamiteFellDown = false;
        detonationDelta = 0f;
        radialImage.fillAmount = 0f;
        fillImage.enabled = radialImage.enabled = true;
        dynamite.gameObject.SetActive(true);
        // Integer spin from -10 to 9 on each axis and an extra 8 units per second downward make
        // each drop tumble differently.
        dynamite.angularVelocity = new Vector3(Random.Range(-10, 10), Random.Range(-10, 10), Random.Range(-10, 10));
        dynamite.velocity += -Vector3.up * 8f;
    }

    private void ExplodePlayersInDistance()
    {
        //--- GET PLAYERS
        var _players = PlayerManager.ReturnPlayers();
        for (int i = 0; i < _players.Length; i++)
        {
            //--- CHECK DISTANCE AND KILL
            if (Vector3.SqrMagnitude(dynamite.transform.position - _players[i].transform.position) < 4f)
            {
                if (BossLevelMgr.instance != null)
                {
                    BossLevelMgr.instance.SetDeadForAchievement();
                }

                _players[i].Die();
            }
        }
    }

    private void Update()
    {
        if (GameManager.m_instance == null || GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            dynamite.isKinematic = true;
            return;
        }
        dynamite.isKinematic = false;


        if (!isActive) return;

        if (!dynamiteFellDown)
        {
            // Waits until vertical speed is at most 0.1, meaning the dynamite has landed, before
            // the marker follows it.
            if (Mathf.Abs(dynamite.velocity.y) > 0.1f) return;
            dynamiteFellDown = true;
        }

        radialImage.transform.position = fillImage.transform.position = dynamite.transform.position;
        explosion.transform.position = dynamite.transform.position;

        if (isOnAppearDelta)
        {
            // At 1.5 per second the appear phase lasts about a third of a second (0.5 / 1.5), with
            // the marker scaled by the curve.
            detonationDelta += Time.deltaTime * 1.5f;
            fillImage.rectTransform.localScale = Vector2.one * explosionAppearCurve.Evaluate(detonationDelta);
            if(detonationDelta >= 0.5f)
            {
                isOnAppearDelta = false;
                detonationDelta = 0f;
            }
            return;
        }

        radialImage.fillAmount = detonationDelta;
        // The countdown fills at 3 per second, so detonation comes about 0.37 seconds (1.1 / 3)
        // later; the image shows the value from the previous frame.
        detonationDelta += Time.deltaTime * 3f;

        //--- EXPLODE FUNC
        if (detonationDelta >= 1.1f)
        {
            fillImage.enabled = false;
            radialImage.enabled = false;
            explosion.Play();
            FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + BOMB_SOUND);
            CameraController.m_instance.Shake();

            //---
            isActive = false;
            dynamite.gameObject.SetActive(false);
            ExplodePlayersInDistance();
            onExplode();
        }
    }
}
