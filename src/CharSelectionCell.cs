/*
 * Drives one tile of the character grid. On each enable it shows the skin's icon, locks or unlocks
 * the tile from the current save slot, and wires its button so a click selects the skin for player
 * 1 through CharSelectionManager.instance. The manager calls SetSelected to mark or clear the tile
 * for each player. The two flags that SetSelected keeps decide the button tint and which marker is
 * shown, using colours read from the manager.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class CharSelectionCell : MonoBehaviour
{
    #region Variables
    [Space(10)]
    [SerializeField] private GameObject m_lockCont;
    /// <summary>
    /// Markers for player 1 and player 2, plus one shown only while both players hold this skin.
    /// </summary>
    [SerializeField] private GameObject m_P1SelectedCont, m_P2SelectedCont, m_bothSelectedCont;
    [SerializeField] private Image m_iconImage;
    [SerializeField] private Button m_button;
    [SerializeField] private Skin m_skinData;
    [SerializeField] private EventReference clickEvent;

    public Skin SkinData { get { return m_skinData; } }

    //Button Action
    private delegate void OnClickAction();
    /// <summary>
    /// Reassigned with = on every enable, so handlers from earlier enables do not accumulate in the
    /// delegate.
    /// </summary>
    private OnClickAction OnClick;
    #endregion

    private void Awake()
    {
        // Only the per-player markers are cleared here; the both-players marker is left to
        // SetButtonColor.
        m_P1SelectedCont.SetActive(false);
        m_P2SelectedCont.SetActive(false);
    }

    private void OnEnable()
    {
        m_iconImage.sprite = m_skinData.icon;
        if (GameSettings.developmentMode)
        {
            m_lockCont.SetActive(false);
            m_iconImage.enabled = true;
            m_button.interactable = true;
        }
        else
        {
            // A tile is locked only when its skin is locked from start and its ID is missing from
            // the save slot's skinsUnlocked. Development mode skips this check and unlocks every
            // tile.
            bool isLock = true;
            if(!m_skinData.isLockedFromStart) { isLock = false; }
            else { isLock = !GameSaveData.ReturnCurrentSaveSlot().skinsUnlocked.Contains(m_skinData.ID); }

            m_lockCont.SetActive(isLock);
            m_iconImage.enabled = !isLock;
            m_button.interactable = !isLock;
        }

        //Set button action
        OnClick = () => { CharSelectionManager.instance.SelectSkin(m_skinData, Player.PLAYER_INDEX.PLAYER_1); };
        // A mouse or pointer click always acts for player 1; player 2 reaches cells only through
        // the manager's index navigation.
        OnClick += () => { SetSelected(Player.PLAYER_INDEX.PLAYER_1, true); };
        // The listener added on an earlier enable is removed first, so a click runs OnClick once.
        m_button.onClick.RemoveAllListeners();
        m_button.onClick.AddListener(() => { OnClick(); });
    }

    #region Set Button State
    public void SetSelected(Player.PLAYER_INDEX _pSelected, bool _isSelected)
    {
        // The click sound plays on every call, so clearing a selection plays it too.
        RuntimeManager.PlayOneShot(clickEvent);
        //Set skin button selected
        switch (_pSelected)
        {
            // Any other player index matches no case, so both flags keep their values and the tint
            // below is just refreshed.
            case Player.PLAYER_INDEX.PLAYER_1:
                isP1Selected = _isSelected;
                m_P1SelectedCont.SetActive(_isSelected);
                break;
            case Player.PLAYER_INDEX.PLAYER_2:
                m_P2SelectedCont.SetActive(_isSelected);
                isP2Selected = _isSelected;
                break;
        }

        SetButtonColor();
    }

    private bool isP1Selected = false, isP2Selected = false;
    private void SetButtonColor()
    {
        // The tint follows the two flags. Player 1 alone gives P1Color, player 2 alone gives
        // P2Color, and both give P1Color with the both-players marker shown. Neither gives
        // NotSelected.
        if(isP1Selected && !isP2Selected)
        {
            m_button.image.color = CharSelectionManager.instance.P1Color;
            m_bothSelectedCont.SetActive(false);
        }
        else if(!isP1Selected && isP2Selected)
        {
            m_button.image.color = CharSelectionManager.instance.P2Color;
            m_bothSelectedCont.SetActive(false);

        }
        else if(isP1Selected && isP2Selected)
        {
            m_button.image.color = CharSelectionManager.instance.P1Color;
            m_bothSelectedCont.SetActive(true);
        }
        else
        {
            m_button.image.color = CharSelectionManager.instance.NotSelected;
            m_bothSelectedCont.SetActive(false);
        }
    }
    #endregion
}
