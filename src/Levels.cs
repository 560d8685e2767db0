using System.Collections.Generic;
using UnityEngine;

namespace HexGame
{
    /// <summary>
    /// The level assets in playing order and the index of the one being played.
    /// </summary>
    public class Levels : ScriptableObject
    {
        [SerializeField] private List<MapTileDataSO> m_Levels = new List<MapTileDataSO>();

        [SerializeField] private int m_CurrentLevelIndex;

        public MapTileDataSO CurrentLevel()
        {
            return m_Levels[m_CurrentLevelIndex];
        }

        public bool IsLastLevel()
        {
            return m_CurrentLevelIndex == m_Levels.Count - 1;
        }
    }
}
