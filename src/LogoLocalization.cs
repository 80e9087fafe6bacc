/*
 * Swaps a logo sprite to match the selected language, setting it on the Image, the SpriteRenderer
 * or both, whichever are assigned. CNS, CNT and JA each get their own sprite, and every other
 * language gets the standard one.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogoLocalization : MonoBehaviour {
    [SerializeField]
    private Image logoRendender;

    [SerializeField]
    private SpriteRenderer logoSpriteRenderer;
    [SerializeField]
    private Sprite cnsLogo;
    [SerializeField]
    private Sprite cntLogo;
    [SerializeField]
    private Sprite jaLogo;
    [SerializeField]
    private Sprite standardLogo;

    /// <summary>
    /// Repeats the selection at Start in case GameSettingData.instance was still null when OnEnable
    /// ran.
    /// </summary>
    private void Start() {
        OnEnable();
    }

    private void OnEnable() {
        if (GameSettingData.instance == null) {
            return;
        }
        // The stored language index is cast to LANGUAGE_SHORTENED, so the order of that enum
        // decides which index maps to which logo.
        switch ((GameSettings.LANGUAGE_SHORTENED)GameSettingData.instance.langaugageSelected) {
            case GameSettings.LANGUAGE_SHORTENED.CNS:
                if (logoSpriteRenderer != null) {
                    logoSpriteRenderer.sprite = cnsLogo;
                }
                if (logoRendender != null) {
                    logoRendender.sprite = cnsLogo;
                }
                break;
            case GameSettings.LANGUAGE_SHORTENED.CNT:
                if (logoSpriteRenderer != null) {
                    logoSpriteRenderer.sprite = cntLogo;
                }
                if (logoRendender != null) {
                    logoRendender.sprite = cntLogo;
                }
                break;
            case GameSettings.LANGUAGE_SHORTENED.JA:
                if (logoSpriteRenderer != null) {
                    logoSpriteRenderer.sprite = jaLogo;
                }
                if (logoRendender != null) {
                    logoRendender.sprite = jaLogo;
                }
                break;
            default:
                if (logoSpriteRenderer != null) {
                    logoSpriteRenderer.sprite = standardLogo;
                }
                if (logoRendender != null) {
                    logoRendender.sprite = standardLogo;
                }
                break;
        }
    }
}
