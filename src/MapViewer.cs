/*
 * Keeps a count of yellow, red and blue antennas for every cell of the result tilemap. It also
 * holds a second grid of target counts that is drawn on the helper tilemap. ResetData loads the
 * targets and the antenna stock from the current level or the save asset, and creates one text
 * label per tiled cell the first time it runs. UpdateResult runs after each antenna change: it
 * adjusts the cells around that point, redraws them and checks whether every tiled cell now
 * matches its target. A full match runs ShowCompletedDialog, and SaveLevel writes the player's
 * current counts back as a target layout.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace HexGame
{
    public class MapViewer : MonoBehaviour
    {
        /// <summary>
        /// Player's result grid. Its size and origin define the index space of both data arrays,
        /// and the helper tilemap is addressed with the same cell coordinates.
        /// </summary>
        public Tilemap m_MapViewerTilemap;

        /// <summary>
        /// Shows the target pattern. ResetData writes it at the same cell positions as the result
        /// tilemap.
        /// </summary>
        public Tilemap m_MapHelperTilemap;

        [Header("Tile Text")] [SerializeField] private Transform m_TileTextRoot;

        [SerializeField] private Transform m_TileHelperTextRoot;

        [SerializeField] private GameObject m_TextPrefab;

        /// <summary>
        /// Eight tiles chosen by a cell's 3-bit colour index. The digits in each name read blue,
        /// red, yellow from left to right, so m_Tile001 is yellow only and m_Tile100 is blue only.
        /// </summary>
        [Header("Result Tiles")] [SerializeField] private Tile m_Tile000;

        [SerializeField] private Tile m_Tile001;


        [SerializeField] private Tile m_Tile010;

        [SerializeField] private Tile m_Tile011;


        [SerializeField] private Tile m_Tile100;

        [SerializeField] private Tile m_Tile101;


        [SerializeField] private Tile m_Tile110;

        [SerializeField] private Tile m_Tile111;

        [SerializeField] private AntennaSelector antennaSelector;

        /// <summary>
        /// Source of targets and antenna stock when no level is set, and the destination of
        /// SaveLevel.
        /// </summary>
        [SerializeField] private MapTileDataSO saveMapToSO;

        [SerializeField] private Levels levels;

        /// <summary>
        /// ResetData overwrites this from levels when levels is assigned; otherwise the inspector
        /// value is used.
        /// </summary>
        [SerializeField] private MapTileDataSO level;

        [SerializeField] private GameObject overlayPanel;

        [SerializeField] private GameObject fisishDialog;

        [SerializeField] private GameObject completedDialog;

        [SerializeField] private GameObject retryDialog;

        public Counter counter;

        [SerializeField] private Animator animal;
        [SerializeField] private ParticleSystem winParticleSystem;
        [SerializeField] private AudioSource winSFX;
        [SerializeField] private AudioSource finishSFX;
        [SerializeField] private AudioSource failSFX;

        /// <summary>
        /// Player's per-cell counts, indexed by cell position minus the result tilemap origin.
        /// Entries stay null for cells that have no tile.
        /// </summary>
        public TilesData[,] m_tilesData;

        /// <summary>
        /// Target counts at the same indices; they are compared cell by cell with m_tilesData to
        /// decide a win.
        /// </summary>
        private TilesData[,] m_helperTilesData;

        private void Awake()
        {
            // The arrays cover the whole bounding box of the tilemap, including empty cells, so
            // every loop over them checks HasTile first.
            var size = m_MapViewerTilemap.size;
            m_tilesData = new TilesData[size.x, size.y];
            m_helperTilesData = new TilesData[size.x, size.y];
            ResetData();
        }

        /// <summary>
        /// Three points 0.2 units from an antenna position, 120 degrees apart, each landing in one
        /// of the cells around that point. For 120 degrees the offset is (cos 120, sin 120) * 0.2 =
        /// (-0.1, 0.173, 0).
        /// </summary>
        private readonly Vector3[] m_positionOffsets =
        {
            GetAngleOffset(0),
            GetAngleOffset(120),
            GetAngleOffset(240)
        };


        /// <summary>
        /// Applies one antenna change to the cell under each of the three offset points, then runs
        /// the win check. removed and added are the antenna types before and after the change, with
        /// None for an empty slot. Offsets that fall on an empty cell are skipped. If two offsets
        /// fall in the same cell, that cell gets the change once per offset.
        /// </summary>
        public void UpdateResult(Vector3 position, AntennaTypes removed, AntennaTypes added)
        {
            foreach (var offset in m_positionOffsets)
            {
                // Find the index of cell
                var cellPosition = m_MapViewerTilemap.WorldToCell(position + offset);

                // Make sure there is existing tile
                if (m_MapViewerTilemap.HasTile(cellPosition))
                {
                    // Convert cell position to array index
                    var arrayIndex = CellPositionToArrayIndex(cellPosition);

                    // Update result item
                    m_tilesData[arrayIndex.x, arrayIndex.y].ApplyChange(removed, added);

                    // Get View Tile
                    var viewTileIndex = m_tilesData[arrayIndex.x, arrayIndex.y].GetViewTileIndex();
                    // The presence index picks one of the eight tiles; for example, red and blue
                    // give 0b110 = 6 and m_Tile110.
                    var tile = GetTileByIndex(viewTileIndex);

                    // Update the tile
                    m_MapViewerTilemap.SetTile(cellPosition, tile);
                }
            }


            // Runs after every change, so the board is checked as soon as the last needed antenna
            // is placed.
            CheckWinningCondition();
        }

        /// <summary>
        /// Returns at the first tiled cell whose total or colour set differs from its target. Exact
        /// per-colour counts are not compared: a target of two yellow and one red (sum 3, index
        /// 0b011) is met by one yellow and two red.
        /// </summary>
        private void CheckWinningCondition()
        {
            var size = m_MapViewerTilemap.size;

            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    var cellPosition = ArrayIndexToCellPosition(new Vector3Int(x, y, 0));
                    if (m_MapViewerTilemap.HasTile(cellPosition))
                    {
                        if (m_tilesData[x, y].Sum != m_helperTilesData[x, y].Sum)
                        {
                            return;
                        }

                        if (m_tilesData[x, y].GetViewTileIndex() != m_helperTilesData[x, y].GetViewTileIndex())
                        {
                            return;
                        }
                    }
                }
            }

            // The completion dialog is started only when a target was loaded, from the level or
            // from the save asset, as ResetData reads them.
            if (level is not null || saveMapToSO is not null)
            {
                Debug.Log("Match found!");
                StartCoroutine(ShowCompletedDialog());
            }
        }


        /// <summary>
        /// Plays the end-of-level sequence. A win plays the success animation and sound, then opens
        /// the completed or final dialog. A loss plays the sad animation and the fail sound, then
        /// opens the retry dialog. The sequence stops at once if the overlay, the completed dialog
        /// or the counter is missing.
        /// </summary>
        public IEnumerator ShowCompletedDialog(bool won = true)
        {
          


            if (overlayPanel == null || completedDialog == null || counter == null)
            {
                yield break;
            }

            if (animal != null)
            {
                animal.SetTrigger(won ? "Success" : "Sad");
            }

            // The overlay is activated fully transparent and gets its original colour back after
            // the wait, so it appears half a second after the sound starts.
            Image panel = overlayPanel.GetComponent<Image>();
            Color originalColor = panel.color;
            Color faintedColor = originalColor;
            faintedColor.a = 0;
            panel.color = faintedColor;

            overlayPanel.SetActive(true);
           
            if (won)
            {
                
                if (winParticleSystem != null)
                {
                    winParticleSystem.Play();
                }
                // levels?.IsLastLevel() != true is also true when levels is unassigned, so without
                // a level list a win plays winSFX. finishSFX plays only on the last level of an
                // assigned list.
                if (winSFX != null && levels?.IsLastLevel() != true)
                {
                    winSFX.Play(); // Start playing success sound
                }
                else if(finishSFX != null && levels?.IsLastLevel() == true)
                {
                    finishSFX.Play(); // Start playing finish sound
                }
            }
            else if (failSFX != null)
            {
                failSFX.Play(); // Start playing fail sound
            }
            
            counter.IsRunning = false;
            yield return new WaitForSeconds(0.5f);

            panel.color = originalColor;

            if (won)
            {
                // On the final level fisishDialog is preferred, with completedDialog as the
                // fallback.
                if (levels?.IsLastLevel() == true)
                {
                    if (fisishDialog != null)
                    {
                        fisishDialog.SetActive(true);
                    }
                    else if (completedDialog != null)
                    {
                        completedDialog.SetActive(true); // Fallback
                    }
                }
                else if (completedDialog != null)
                {
                    completedDialog.SetActive(true);
                }
            }
            else if (retryDialog != null)
            {
                retryDialog.SetActive(true);
            }
        }


        /// <summary>
        /// Unit vector at the given angle in the XY plane, scaled to 0.2 world units.
        /// </summary>
        private static Vector3 GetAngleOffset(float angleInDegree)
        {
            return new Vector3(Mathf.Cos(angleInDegree * Mathf.Deg2Rad), Mathf.Sin(angleInDegree * Mathf.Deg2Rad), 0) *
                   0.2f;
        }

        /// <summary>
        /// Index bits are 1 for yellow, 2 for red and 4 for blue, as built by
        /// TilesData.GetViewTileIndex. Any other value gets m_Tile000.
        /// </summary>
        private Tile GetTileByIndex(int index)
        {
            return index switch
            {
                0 => m_Tile000,
                1 => m_Tile001,
                2 => m_Tile010,
                3 => m_Tile011,
                4 => m_Tile100,
                5 => m_Tile101,
                6 => m_Tile110,
                7 => m_Tile111,
                _ => m_Tile000
            };
        }

        /// <summary>
        /// The tilemap origin is the lowest cell of its bounds, so subtracting it gives a
        /// zero-based index. For example, with origin (-3,-2,0), cell (0,0,0) becomes index
        /// (3,2,0).
        /// </summary>
        private Vector3Int CellPositionToArrayIndex(Vector3Int cellPosition)
        {
            return cellPosition - m_MapViewerTilemap.origin;
        }

        /// <summary>
        /// Inverse of CellPositionToArrayIndex.
        /// </summary>
        public Vector3Int ArrayIndexToCellPosition(Vector3Int arrayIndex)
        {
            return arrayIndex + m_MapViewerTilemap.origin;
        }

        [ContextMenu("Reset Data")]
        public void ResetData()
        {
            //Using the Selected Level
            if (levels != null)
            {
                level = levels.CurrentLevel();
            }

            var size = m_MapViewerTilemap.size;

            // Counts tiled cells only, with x in the outer loop and y in the inner one. This is
            // the order in which SaveLevel writes tile entries, so tile[index] matches the cell it
            // was saved from. The tile list must hold at least as many entries as there are tiled
            // cells.
            int index = 0;

            //Setting the Antenna numbers Yellow Red and blue from the selected level if the level is provided
            if (antennaSelector is not null)
            {
                if (level is not null)
                {
                    antennaSelector.AntennaYellowCount = level.yellowAntennas;
                    antennaSelector.AntennaRedCount = level.redAntennas;
                    antennaSelector.AntennaBlueCount = level.blueAntennas;
                }
                else if (saveMapToSO is not null)
                {
                    antennaSelector.AntennaYellowCount = saveMapToSO.yellowAntennas;
                    antennaSelector.AntennaRedCount = saveMapToSO.redAntennas;
                    antennaSelector.AntennaBlueCount = saveMapToSO.blueAntennas;
                }
            }

            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    var cellPosition = ArrayIndexToCellPosition(new Vector3Int(x, y, 0));
                    if (m_MapViewerTilemap.HasTile(cellPosition))
                    {
                        // Labels are created once per cell; later resets reuse them and only clear
                        // the counts. Both arrays are filled together, so the player entry being
                        // non-null means the helper entry is too.
                        if (m_tilesData[x, y] == null)
                        {

                            // Player's tiles
                            Vector3 textPosition = m_MapViewerTilemap.CellToWorld(cellPosition);
                            // Moves the player label off the tilemap plane to z -0.1; the helper
                            // label keeps the z returned by CellToWorld.
                            textPosition.z = -0.1f;
                            GameObject textGameObject = Instantiate(m_TextPrefab, textPosition, Quaternion.identity,
                                m_TileTextRoot);
                            m_tilesData[x, y] = new TilesData(textGameObject);

                            // Hints' Tiles
                            textPosition = m_MapHelperTilemap.CellToWorld(cellPosition);
                            GameObject assistTextGameObject = Instantiate(m_TextPrefab, textPosition,
                                Quaternion.identity, m_TileHelperTextRoot);
                            m_helperTilesData[x, y] = new TilesData(assistTextGameObject);
                        }


                        //Populate Player's Tiles
                        m_tilesData[x, y].Clear();
                        // After Clear the index is 0, so every player cell is redrawn with
                        // m_Tile000.
                        Tile tile = GetTileByIndex(m_tilesData[x, y].GetViewTileIndex());
                        m_MapViewerTilemap.SetTile(cellPosition, tile);

                        //Populate Assisted Tiles
                        if (level is not null)
                        {
                            m_helperTilesData[x, y].YellowCount = level.tile[index].yellowTiles;
                            m_helperTilesData[x, y].RedCount = level.tile[index].redTiles;
                            m_helperTilesData[x, y].BlueCount = level.tile[index].blueTiles;
                            // Shows the target total on the helper label, or nothing for a zero
                            // target.
                            m_helperTilesData[x, y].SetDefaultText();
                            tile = GetTileByIndex(m_helperTilesData[x, y].GetViewTileIndex());
                            m_MapHelperTilemap?.SetTile(cellPosition, tile);
                        }
                        else if (saveMapToSO is not null)
                        {
                            m_helperTilesData[x, y].YellowCount = saveMapToSO.tile[index].yellowTiles;
                            m_helperTilesData[x, y].RedCount = saveMapToSO.tile[index].redTiles;
                            m_helperTilesData[x, y].BlueCount = saveMapToSO.tile[index].blueTiles;
                            m_helperTilesData[x, y].SetDefaultText();
                            tile = GetTileByIndex(m_helperTilesData[x, y].GetViewTileIndex());
                            m_MapHelperTilemap?.SetTile(cellPosition, tile);
                        }

                        // Advanced only for tiled cells, so it counts entries in the tile list
                        // rather than grid positions.
                        index++;
                    }
                }
            }
        }


        #region Saving to Scriptable Object

        /// <summary>
        /// Stores the player's current counts as a target layout, with one entry per tiled cell in
        /// the order ResetData reads them back. The antenna stock fields of the asset are not
        /// written.
        /// </summary>
        public void SaveLevel()
        {
            if (saveMapToSO is null)
            {
                Debug.LogWarning("No Scriptable Object is assigned!");
                return;
            }
            
            saveMapToSO.mapSize = m_MapViewerTilemap.size;
            // The list is replaced rather than appended to, so the asset holds only the current
            // layout.
            saveMapToSO.tile = new List<TileDataSO>();
            for (int x = 0; x < saveMapToSO.mapSize.x; x++)
            {
                for (int y = 0; y < saveMapToSO.mapSize.y; y++)
                {
                    var cellPosition = ArrayIndexToCellPosition(new Vector3Int(x, y, 0));
                    if (m_MapViewerTilemap.HasTile(cellPosition) && m_tilesData[x, y] != null)
                    {
                        var tileData = new TileDataSO()
                        {
                            yellowTiles = m_tilesData[x, y].YellowCount,
                            redTiles = m_tilesData[x, y].RedCount,
                            blueTiles = m_tilesData[x, y].BlueCount,
                            cellCoords = cellPosition
                        };
                        saveMapToSO.tile.Add(tileData);
                    }
                }
            }

            Debug.Log("Level is saved to Scriptable Object Asset!");
        }

        #endregion

        /// <summary>
        /// Per-cell colour counts plus the label that shows their total; it is used for both the
        /// player's grid and the targets.
        /// </summary>
        public class TilesData
        {
            private readonly TMP_Text m_text;

            public int YellowCount { get; set; }
            public int RedCount { get; set; }
            public int BlueCount { get; set; }
            public int Sum => YellowCount + RedCount + BlueCount;

            public TilesData(GameObject textGameObject)
            {
                // The text component may sit on a child of the prefab. If none is found, SetText
                // does nothing.
                m_text = textGameObject.GetComponentInChildren<TMP_Text>();
                Clear();
            }

            public void Clear()
            {
                YellowCount = 0;
                RedCount = 0;
                BlueCount = 0;
                SetText("");
            }

            /// <summary>
            /// Moves one antenna out of this cell and another in. Removals clamp at zero, and None
            /// as added changes nothing. Example: yellow 1, red 0 with removed Yellow and added Red
            /// gives yellow 0, red 1 and the label "1".
            /// </summary>
            public void ApplyChange(AntennaTypes removed, AntennaTypes added)
            {
                switch (removed)
                {
                    case AntennaTypes.None:
                        break;
                    case AntennaTypes.Yellow:
                        YellowCount = Mathf.Max(YellowCount - 1, 0);
                        break;
                    case AntennaTypes.Red:
                        RedCount = Mathf.Max(RedCount - 1, 0);
                        break;
                    case AntennaTypes.Blue:
                        BlueCount = Mathf.Max(BlueCount - 1, 0);
                        break;
                }

                switch (added)
                {
                    case AntennaTypes.Yellow:
                        YellowCount++;
                        break;
                    case AntennaTypes.Red:
                        RedCount++;
                        break;
                    case AntennaTypes.Blue:
                        BlueCount++;
                        break;
                }


                // Set default text
                SetDefaultText();
            }

            public void SetDefaultText()
            {
                SetText(Sum > 0 ? Sum.ToString() : "");
            }

            /// <summary>
            /// Builds presence bits, not counts: yellow 1, red 2, blue 4. Two yellows and a blue
            /// give 0b101 = 5.
            /// </summary>
            public int GetViewTileIndex()
            {
                int hasYellow = YellowCount > 0 ? 0b001 : 0;
                int hasRed = RedCount > 0 ? 0b010 : 0;
                int hasBlue = BlueCount > 0 ? 0b100 : 0;

                return hasYellow | hasRed | hasBlue;
            }

            private void SetText(string str)
            {
                if (m_text == null)
                {
                    return;
                }

                m_text.text = str;
            }
        }
    }
}
