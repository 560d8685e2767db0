using System;
using System.Collections.Generic;
using UnityEngine;

namespace HexGame
{
    /// <summary>
    /// A level asset: the antenna stock and, per board tile in x then y order, the target counts.
    /// MapViewer.SaveLevel writes one from the player's map.
    /// </summary>
    public class MapTileDataSO : ScriptableObject
    {
        public Vector3Int mapSize;

        public List<TileDataSO> tile = new List<TileDataSO>();

        public int yellowAntennas;
        public int redAntennas;
        public int blueAntennas;
    }

    /// <summary>
    /// The antenna counts of each colour on one board tile.
    /// </summary>
    [Serializable]
    public class TileDataSO
    {
        public int yellowTiles;
        public int redTiles;
        public int blueTiles;
        public Vector3Int cellCoords;
    }
}
