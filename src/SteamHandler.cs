/*
 * Pauses the game while the Steam overlay is open. Once Steamworks is initialized, Start registers
 * a callback that sets Time.timeScale to 0 and raises isHUDactive when the overlay opens. When it
 * closes, the callback restores a time scale of 1 and clears the flag.
 */
using UnityEngine;
using Steamworks;

public class SteamHandler : MonoBehaviour
{
    public static bool isHUDactive { get; protected set; }

    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

    void Start()
    {
        // Initializa le callback de steamworks lorsqu'il est actif
        if (SteamManager.Initialized)
        {
            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        }
    }

    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        if (pCallback.m_bActive != 0)
        {
            Time.timeScale = 0f;
            isHUDactive = true;
        }
        else
        {
            Time.timeScale = 1f;
            isHUDactive = false;
        }
    }
}
