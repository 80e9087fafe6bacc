/*
 * Keeps a static list of per-player screen-space indicators instantiated from a Resources prefab.
 * CreateIndicator places a hidden one under a canvas, and SetActive shows or hides every indicator
 * for a player index and moves it to the screen position of a world point. Player 2 uses the
 * split-screen camera while that camera is active.
 */
using System.Collections.Generic;
using UnityEngine;


public class StandingInidcator : MonoBehaviour
{
    private const string INDICATOR_PREFAB_PATH = "LoadableObjects/StandIndicator";
    /// <summary>
    /// Created lazily by the first CreateIndicator; SetActive does nothing before that.
    /// </summary>
    private static List<StandingInidcator> standingIndicators;
    private Player.PLAYER_INDEX index;

    public static void CreateIndicator(Player.PLAYER_INDEX _playerIndex, Transform _canvas)
    {
        if(standingIndicators == null)
            standingIndicators = new List<StandingInidcator>();

        StandingInidcator indicator = Instantiate(Resources.Load<StandingInidcator>(INDICATOR_PREFAB_PATH));
        indicator.index = _playerIndex;
        indicator.transform.SetParent(_canvas);

        standingIndicators.Add(indicator);

        indicator.gameObject.SetActive(false);

        // Unity reports destroyed objects as null, so each new indicator also drops entries whose
        // objects were destroyed.
        ClearNonExistingPoints();
    }

    public static void SetActive(bool _state, Vector3 _position, Player.PLAYER_INDEX _playerIndex)
    {
         if(standingIndicators == null)
            return;

         // Applies to every indicator with a matching index, not just the first.
         for (int i = 0; i < standingIndicators.Count; i++)
         {
            if(standingIndicators[i].index == _playerIndex)
            {
                if(standingIndicators[i] == null)
                    return;
                standingIndicators[i].gameObject.SetActive(_state);

                if(_state)
                {
                    // Special cases for two viewports
                    if(_playerIndex == Player.PLAYER_INDEX.PLAYER_2 && CameraController.m_instance.SplitScreenCamera.isActiveAndEnabled)
                        standingIndicators[i].transform.position = UISystem.ConvertToScreenPos(_position, CameraController.m_instance.SplitScreenCamera.Camera);
                    else
                        standingIndicators[i].transform.position = UISystem.ConvertToScreenPos(_position, null);
                }
            }
        }
    }
    

    private static void ClearNonExistingPoints()
    {
        // Iterates backwards so RemoveAt does not shift entries still to be visited.
        for(int i = standingIndicators.Count - 1; i >= 0; i --)
        {
            if(standingIndicators[i] == null)
                standingIndicators.RemoveAt(i);
        }
    }
}
