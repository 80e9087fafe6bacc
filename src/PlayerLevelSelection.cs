/*
 * Animates a character preview for the level selection screen: each model gets a random animator
 * speed, fires a random action animation at random intervals, and turns its neck and spine towards
 * the mouse. The static CreatePlayers spawns the saved skins' selection prefabs and hides the
 * second container when no second player has joined.
 */
using FMOD;
using FMODUnity;
using UnityEngine;

public class PlayerLevelSelection : MonoBehaviour
{
    [SerializeField]
    Transform m_neck;
    [SerializeField] 
    Transform m_spineBone;

    Animator m_animator;

    Vector2 inputPos;
    Vector2 currentPos;
    float deltaTimeSpeed;
    float deltaTimeAction;
    float deltaTimeActionTarget;

    private void Start()
    {
        m_animator = GetComponent<Animator>();
        m_animator.speed = Random.Range(0.7f, 1.0f);
        deltaTimeSpeed = Random.Range(1f, 4f);
        deltaTimeActionTarget = Random.Range(5f, 10f);
    }

    public static void CreatePlayers(Transform _p1Cont, Transform _p2Cont)
    {
        Instantiate(Skin.GetSkinByIndex(GameSaveData.ReturnCurrentSaveSlot().p1SelectedSkinID).selectionPrefab, _p1Cont, false);

        if(!GameSettings.isP2Joined)
        {
            _p2Cont.gameObject.SetActive(false);
            return;
        }
        Instantiate(Skin.GetSkinByIndex(GameSaveData.ReturnCurrentSaveSlot().p2SelectedSkinID).selectionPrefab, _p2Cont, false);

    }

    public void AnimAction()
    {
        m_animator.SetTrigger("ActionSet");
        // The integer overload of Random.Range excludes the maximum, so the action is 0 to 4.
        m_animator.SetFloat("Action", (float)Random.Range(0, 5));
        deltaTimeActionTarget = Random.Range(8f, 12f);
        deltaTimeAction = 0f;
    }


    void Update()
    {

        deltaTimeAction += Time.deltaTime;

        if(deltaTimeActionTarget <= deltaTimeAction)
        {
            AnimAction();
        }

        inputPos = new Vector2(Mathf.Clamp(Input.mousePosition.x,0f,Screen.width),Mathf.Clamp(Input.mousePosition.y,0f, Screen.height));
        // Converts the clamped mouse position to an offset from the screen centre, from -0.5 to
        // 0.5; at the right edge, x is -0.5, which gives a neck yaw of -20 degrees.
        inputPos = new Vector2((Screen.width/2 - inputPos.x)/Screen.width, (Screen.height / 2 - inputPos.y) / Screen.height);

        if(m_neck != null)
        {
            currentPos = Vector2.Lerp(currentPos, inputPos, Time.deltaTime * deltaTimeSpeed);
            m_neck.localEulerAngles = new Vector3(currentPos.y * 25f, currentPos.x * 40f, currentPos.x * 5f);
            m_spineBone.localEulerAngles = new Vector3(Mathf.Clamp(currentPos.y*25f, -15f,15f), Mathf.Clamp(currentPos.x * 40f, -30f, 30f), 0);

        }
    }
}
