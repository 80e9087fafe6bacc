/*
 * Keeps one static list of players that the whole game shares, and answers spatial queries over
 * it. It can find the interactable players within a distance of a point, or the nearest of a set
 * of positions to a target. AddPlayerToPlayerManager and ReturnPlayers create the list lazily, and
 * ClearPlayerManager replaces it with an empty one. The two refresh methods pass keybind and input
 * refreshes on to each registered player, in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PlayerManager
{
    private static List<Player> m_players { get; set; }

    public static void ClearPlayerManager()
    {
        m_players = new List<Player>();
    }

    public static void AddPlayerToPlayerManager(Player _player)
    {
        if ( m_players is null )
        {
            m_players = new List<Player>();
        }
        
        m_players.Add(_player);
    }

    /// <summary>
    /// Returns null only if the list was never created. Otherwise it returns a new array, possibly
    /// empty, of players whose distance is at most _distance (inclusive) and whose
    /// canPlayerInteract is set.
    /// </summary>
    public static Player[] PlayersWithinRange( Vector3 _targetPosition, float _distance )
    {
        if ( m_players is null )
        {
            return null;
        }

        List<Player> playerInRange = new List<Player>();

        for ( int i = 0; i < m_players.Count; i++ )
        {
            float dist = Vector3.Distance(m_players[i].ReturnPosition(), _targetPosition);

            if ( _distance >= dist && m_players[i].canPlayerInteract )
            {
                playerInRange.Add(m_players[i]);
            }
        }
        
        return playerInRange.ToArray();
    }

    /// <summary>
    /// Entries equal to Vector3.zero are skipped as empty slots. Because minDist starts at 100,
    /// only distances strictly below 100 can win. For example, positions 50 and 120 units away give
    /// index 0 and distance 50. If every position is 100 or more units away, or every position is
    /// zero, the method returns null.
    /// </summary>
    public static DistancePointer RefreshDistances( Vector3[] _arrayPositions, Vector3 _targetPosition )
    {
        float minDist = 100;
        int shortestIndex = -1;

        for ( int i = 0; i < _arrayPositions.Length; i++ )
        {
            if ( _arrayPositions[i] == Vector3.zero )
            {
                continue;
            }
            
            float playerDist = Vector3.Distance(_arrayPositions[i], _targetPosition);

            if ( minDist > playerDist )
            {
                minDist = playerDist;
                shortestIndex = i;
            }
        }

        if ( shortestIndex == -1 )
        {
            return null;
        }
        
        return new DistancePointer(shortestIndex, minDist);
    }

    /// <summary>
    /// Hands out a copy of the list as an array, so callers cannot add or remove registered players
    /// through the result.
    /// </summary>
    public static Player[] ReturnPlayers()
    {
        if ( m_players is null )
        {
            m_players = new List<Player>();
        }

        return m_players.ToArray();
    }
    
    public static void RefreshPlayersKeybindsPopups()
    {
        for (int i = 0; i < m_players.Count; i++)
        {
            m_players[i].RefreshKeybinds();
        }
    }

    public static void RefreshPlayersInputs()
    {
        for (int i = 0; i < m_players.Count; i++)
        {
            m_players[i].inputManager.RefreshInputs();
        }
    }

    /// <summary>
    /// Pairs the winning array index with its distance; both are fixed at construction.
    /// </summary>
    public class DistancePointer
    {
        public int index { get; }
        public float distance { get; }

        public DistancePointer( int _index, float _distance )
        {
            this.index = _index;
            this.distance = _distance;
        }
    }
}
