using UnityEngine;
using UnityEngine.Tilemaps;

namespace HexGame
{
    /// <summary>
    /// Holds the player's stock of each antenna colour, the colour the colour buttons selected and
    /// the tile shown for each colour.
    /// </summary>
    public class AntennaSelector : MonoBehaviour
    {
        [Header("Antenna Tiles")] [SerializeField] private Tile m_BackgroundTile;

        [SerializeField] private Tile m_YellowTile;

        [SerializeField] private Tile m_RedTile;

        [SerializeField] private Tile m_BlueTile;

        public int AntennaYellowCount { get; set; }
        public int AntennaRedCount { get; set; }
        public int AntennaBlueCount { get; set; }

        public AntennaTypes SelectedAntennaType { get; set; }

        public Tile GetAntennaTile(AntennaTypes type)
        {
            return type switch
            {
                AntennaTypes.Yellow => m_YellowTile,
                AntennaTypes.Red => m_RedTile,
                AntennaTypes.Blue => m_BlueTile,
                _ => m_BackgroundTile
            };
        }

        /// <summary>
        /// Any tile that is not an antenna's, the background included, gives None.
        /// </summary>
        public AntennaTypes GetAntennaTypeFromTile(TileBase tile)
        {
            if (tile == m_YellowTile) return AntennaTypes.Yellow;
            if (tile == m_RedTile) return AntennaTypes.Red;
            if (tile == m_BlueTile) return AntennaTypes.Blue;
            return AntennaTypes.None;
        }

        /// <summary>
        /// Selecting None needs no stock, so it always clears.
        /// </summary>
        public bool CanConsumeSelectedAntenna()
        {
            return SelectedAntennaType switch
            {
                AntennaTypes.Yellow => AntennaYellowCount > 0,
                AntennaTypes.Red => AntennaRedCount > 0,
                AntennaTypes.Blue => AntennaBlueCount > 0,
                _ => true
            };
        }

        /// <summary>
        /// Takes one antenna of the selected colour from stock and returns its tile.
        /// </summary>
        public Tile ConsumeSelectedAntenna()
        {
            ChangeStock(SelectedAntennaType, -1);
            return GetAntennaTile(SelectedAntennaType);
        }

        public void RestoreAntenna(AntennaTypes type)
        {
            ChangeStock(type, 1);
        }

        private void ChangeStock(AntennaTypes type, int change)
        {
            switch (type)
            {
                case AntennaTypes.Yellow:
                    AntennaYellowCount += change;
                    break;
                case AntennaTypes.Red:
                    AntennaRedCount += change;
                    break;
                case AntennaTypes.Blue:
                    AntennaBlueCount += change;
                    break;
            }
        }
    }
}
