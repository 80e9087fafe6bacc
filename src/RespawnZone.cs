/*
 * A trigger volume that resets whatever enters it. It first spawns an optional splash effect at
 * the entering object. It then tries, in order, to respawn a pullable object, reset a forklift,
 * kill a player, and handle objects on the Box layer. Each handled case requests a one-shot FMOD
 * sound, but only a LIQUID zone actually plays one. The two static Try methods report whether they
 * acted, so OnTriggerEnter can return early after them.
 */
using FMODUnity;
using UnityEngine;

public class RespawnZone : MonoBehaviour
{
    private const string LIQUID_SMALL_SOUND = "liquidDropSmall";
    private const string LIQUID_BIG_SOUND = "liquidDropBig";

    [SerializeField] private GameObject m_splashFX;
    [SerializeField] private RESPAWN_TYPE respawnType;

    public enum RESPAWN_TYPE
    {
        LIQUID,
        OTHER
    }

    /// <summary>
    /// Builds the event path from SoundSystem.SFX_PATH plus the big or small drop name. The switch
    /// has no OTHER case, so zones of that type stay silent.
    /// </summary>
    private void PlayRespawnSound( bool _isBig )
    {
        switch (respawnType)
        {
            case RESPAWN_TYPE.LIQUID:
                if ( _isBig )
                    RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + LIQUID_BIG_SOUND);
                else
                    RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + LIQUID_SMALL_SOUND);

                break;
        } 
    }

    /// <summary>
    /// Acts only on a Player-tagged object that has a Player component and is not already Dead, so
    /// repeated trigger hits never kill twice. It notifies the boss level manager if one exists,
    /// then hides both keybind popups. In every other case it returns false and changes nothing.
    /// </summary>
    public static bool TryKillPlayer( GameObject _other )
    {
        if ( !_other.gameObject.CompareTag("Player") )
        {
            return false;
        }

        Player player = _other.GetComponent<Player>();

        if ( player == null || player.GetPlayerState() == Player.PLAYER_STATE.Dead )
        {
            return false;
        }

        if (BossLevelMgr.instance != null)
            BossLevelMgr.instance.SetDeadForAchievement();

        player.Die();
        
        player.m_keybindPopUp.SetActiveAndUpdate ( false, null );
        player.m_keybindPopUpExtra.SetActiveAndUpdate ( false, null );
        return true;
    }

    /// <summary>
    /// Searches the object and its ancestors, so a collider on a child part still respawns the
    /// whole pullable object.
    /// </summary>
    public static bool TryRespawnPullable( GameObject _other )
    {
        PullableObject pullableObj = _other.gameObject.GetComponentInParent<PullableObject>();

        if ( pullableObj == null )
        {
            return false;
        }

        pullableObj.interactableObject.Respawn();
        return true;
    }

    private void OnTriggerEnter( Collider other )
    {
        if ( m_splashFX != null )
        {
            // The splash is placed at the entering object's position, not at the zone's.
            Instantiate(m_splashFX).transform.position = other.gameObject.transform.position;
        }

        if ( TryRespawnPullable(other.gameObject) )
        {
            PlayRespawnSound(true);
            return;
        }
        
        // This forklift branch does not return, so a forklift still goes on through the player and
        // box checks below.
        if (other.gameObject.layer == LayerMask.NameToLayer("Forklift"))
        {
            other.gameObject.GetComponent<ForkliftController>().ResetToStart();
            PlayRespawnSound(true);
        }

        if ( TryKillPlayer(other.gameObject) )
        {
            PlayRespawnSound(true);
            return;
        }

        // On the Box layer, a Respawnable component takes priority and ends handling. Otherwise
        // the capacity-box interface is looked up on the object itself, then on its parent.
        if ( other.gameObject.layer == LayerMask.NameToLayer("Box") )
        {
            Respawnable respawnable = other.GetComponent<Respawnable>();

            if ( respawnable != null )
            {
                PlayRespawnSound(true);
                respawnable.Respawn();
                return;
            }

            ICapacityBox box = other.GetComponent<ICapacityBox>();

            if (box == null && other.transform.parent != null)
                box = other.transform.parent.GetComponent<ICapacityBox>();

            if (box != null)
            {
                box.ResetToStart();
                // The sound is skipped for a box that is already completed.
                if ( !box.IsCompleted() )
                {
                    PlayRespawnSound(true);
                }
            }


            if ( other == null )
            {
                return;
            }
            
            if ( other.transform.parent == null )
            {
                return;
            }
            
            // Finally, a destroyable liftable box found from the parent object has its
            // manufacturing part destroyed. The small sound plays only when that part is not
            // completed.
            var liftableBox = LiftableBox.ReturnByGameObject(other.transform.parent.gameObject);
            
            if (liftableBox != null && liftableBox.IsDestroyable)
            {
                if ( liftableBox.ReturnManufacturingPart() != null )
                {

                    if ( !liftableBox.ReturnManufacturingPart().isCompleted)
                    {
                        PlayRespawnSound(false);
                    }
                    liftableBox.ReturnManufacturingPart().Die(false, false);
                }
            }
        }
    }
}
