/*
 * Turns a mouse click or a touch into an antenna change on the placement tilemap. The screen point
 * becomes a world point. When a background tilemap is set, the point must lie on one of its tiles
 * and is snapped to the nearest of six corner points of that cell if it is close enough. Tapping a
 * cell whose antenna differs from the selected type swaps in the selected antenna when stock
 * allows; tapping the same type clears it if m_ClearAntennaOn2ndClick is on. Each change moves
 * stock through AntennaSelector and is passed to MapViewer.UpdateResult so the surrounding result
 * cells are recounted.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

namespace HexGame
{
    public class Placement : MonoBehaviour
    {
        [SerializeField] private Tilemap m_PlacementTilemap;

        [SerializeField] private AntennaSelector m_AntennaSelector;

        [SerializeField] private MapViewer m_MapViewer;

        [SerializeField] private bool m_ClearAntennaOn2ndClick = true;

        [SerializeField] private Tilemap backgroundTilemap;
    
        /// <summary>
        /// Cached from the background cell size in Start and used for the corner offsets in
        /// GetNeighbors.
        /// </summary>
        private Vector2 tileSize;
        /// <summary>
        /// This field and placementWorldPosition are set by PlaceInternal just before
        /// SnapMousePosition reads them.
        /// </summary>
        private Vector3Int worldPosToCellCoord = Vector3Int.zero;
        private Vector3Int prevCell;
        private Vector3[] neighborPos;
        Camera cam;

        [SerializeField] private GameObject menuOverlay; 
        [SerializeField] private AudioSource sfx;

        [SerializeField] private Counter counter;
        private Vector3 placementWorldPosition;

        void Start()
        {
            tileSize = backgroundTilemap.cellSize;
            cam = Camera.main;
        }

        /// <summary>
        /// Sets z to 0 so that cell lookups use the tilemap plane.
        /// </summary>
        public void PlaceWithMouse()
        {
            Vector2 mousePos = Mouse.current.position.ReadValue();
            Vector3 worldPos = cam.ScreenToWorldPoint(mousePos);
            worldPos.z = 0;
            PlaceInternal(worldPos);
        }

        public void PlaceWithTouch()
        {
            Vector2 touchPos = Touchscreen.current.position.ReadValue();
            Vector3 worldPos = cam.ScreenToWorldPoint(touchPos);
            worldPos.z = 0;
            PlaceInternal(worldPos);
        }

        private void PlaceInternal(Vector3 worldPosition)
        {
            // Input is ignored while the menu overlay is open.
            if (menuOverlay != null && menuOverlay.activeSelf)
            {
                return;
            }
            
            // Clears the counter's wait-for-input flag on any tap past the menu check, even one
            // that then lands off the board.
            if (counter != null && counter.WaitingForInputToStartTimer)
            {
                counter.WaitingForInputToStartTimer = false;
            }
            
            
                placementWorldPosition = worldPosition;
                
                Vector3Int pos;
                if (backgroundTilemap != null)
                {
                    Vector3Int backgroundCell = backgroundTilemap.WorldToCell(worldPosition);
                    
                    // Taps off the background board are dropped before any sound plays.
                    if (!backgroundTilemap.HasTile(backgroundCell))
                    {
                        return;
                    }
                    
                    worldPosToCellCoord = backgroundTilemap.WorldToCell(worldPosition);
                    // The snap depends on the two fields set just above, so this order matters.
                    Vector3 snappedPos = SnapMousePosition();
                    if (sfx != null)
                    {
                        sfx.Play();
                    }

                    // The snapped point selects the placement cell, so a tap near a corner lands
                    // on the antenna slot at that corner.
                    pos = m_PlacementTilemap.WorldToCell(snappedPos);
                   
                }
                else
                {
                    pos = m_PlacementTilemap.WorldToCell(worldPosition);
                   
                }
                



            if (!m_PlacementTilemap.HasTile(pos))
            {
                return;
            }

            TileBase currentTile = m_PlacementTilemap.GetTile(pos);
            AntennaTypes currentTileAntennaType = m_AntennaSelector.GetAntennaTypeFromTile(currentTile);

            // If player taps on another
            if (currentTileAntennaType != m_AntennaSelector.SelectedAntennaType)
            {
                // Player doesn't have antenna on hand
                if (!m_AntennaSelector.CanConsumeSelectedAntenna())
                {
                    // Stock is checked before anything changes, so with none left the tile, the
                    // stock and the result counts all stay in step.
                    return;
                }

                // Restore old antenna to selector
                m_AntennaSelector.RestoreAntenna(currentTileAntennaType);

                // Change tile to current antenna's tile
                m_PlacementTilemap.SetTile(pos, m_AntennaSelector.ConsumeSelectedAntenna());

                // Update result
                m_MapViewer.UpdateResult(m_PlacementTilemap.CellToWorld(pos), currentTileAntennaType,
                    m_AntennaSelector.SelectedAntennaType);
            }

            // If player tap on same selected antenna => Remove it
            else if (m_ClearAntennaOn2ndClick)
            {
                // Restore old antenna to selector
                m_AntennaSelector.RestoreAntenna(currentTileAntennaType);

                // Change tile to background
                m_PlacementTilemap.SetTile(pos, m_AntennaSelector.GetAntennaTile(AntennaTypes.None));

                // Update result
                m_MapViewer.UpdateResult(m_PlacementTilemap.CellToWorld(pos), currentTileAntennaType,
                    AntennaTypes.None);
            }
        }

        /// <summary>
        /// Puts the None tile on every tiled placement cell. Antenna stock and result counts are
        /// reloaded by MapViewer.ResetData.
        /// </summary>
        [ContextMenu("Reset Data")]
        public void ResetData()
        {
            Tile backgroundTile = m_AntennaSelector.GetAntennaTile(AntennaTypes.None);

            // Iterate inside array
            var size = m_PlacementTilemap.size;
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    var cellPosition = ArrayIndexToCellPosition(new Vector3Int(x, y, 0));
                    if (m_PlacementTilemap.HasTile(cellPosition))
                    {
                        m_PlacementTilemap.SetTile(cellPosition, backgroundTile);
                    }
                }
            }
        }

        private Vector3Int CellPositionToArrayIndex(Vector3Int cellPosition)
        {
            return cellPosition - m_PlacementTilemap.origin;
        }

        private Vector3Int ArrayIndexToCellPosition(Vector3Int arrayIndex)
        {
            return arrayIndex + m_PlacementTilemap.origin;
        }

        /// <summary>
        /// Snaps to the nearest corner when it is closer than half a cell width. With cell width 1,
        /// a tap 0.3 from a corner snaps to it; a tap 0.6 from every corner keeps its own position.
        /// </summary>
        private Vector3 SnapMousePosition()
        {
            GetNeighbors(backgroundTilemap, worldPosToCellCoord, out neighborPos);
            int closestNeighbor = GetClosestNeighbor(neighborPos, placementWorldPosition);
            if (Vector3.Distance(placementWorldPosition, neighborPos[closestNeighbor]) < backgroundTilemap.cellSize.x / 2)
            {
                return neighborPos[closestNeighbor];
            }
            return placementWorldPosition;
        }

        private Vector3 GetMousePos()
        {
            Vector3 mousePos = cam.ScreenToWorldPoint(Mouse.current.position.ReadValue());
            mousePos.z = 0f;
            return mousePos;
        }

        /// <summary>
        /// Returns six points around the cell's world position. The top and bottom points sit half
        /// the cell height away; the four side points sit half the width across and a quarter of
        /// the height up or down. They are listed counter-clockwise from the top. With a cell size
        /// of (1, 1.15), the upper-left offset is (-0.5, 0.2875).
        /// </summary>
        private void GetNeighbors([NotNull] Tilemap tilemap, Vector3Int pos, out Vector3[] neighbors)
        {
            if (tilemap == null)
            {
                throw new ArgumentNullException(nameof(tilemap));
            }

            neighbors = new Vector3[]
            {
                tilemap.CellToWorld(pos) + new Vector3(0, tileSize.y / 2, 0),
                tilemap.CellToWorld(pos) + new Vector3(-tileSize.x / 2, tileSize.y / 4, 0),
                tilemap.CellToWorld(pos) + new Vector3(-tileSize.x / 2, -tileSize.y / 4, 0),
                tilemap.CellToWorld(pos) + new Vector3(0, -tileSize.y / 2, 0),
                tilemap.CellToWorld(pos) + new Vector3(tileSize.x / 2, -tileSize.y / 4, 0),
                tilemap.CellToWorld(pos) + new Vector3(tileSize.x / 2, tileSize.y / 4, 0)
            };
        }

        /// <summary>
        /// Linear scan; on equal distances the earlier index wins, because only a strictly shorter
        /// distance replaces it.
        /// </summary>
        private int GetClosestNeighbor([NotNull] Vector3[] neighbors, Vector3 pos) {
            if (neighbors == null) {
                throw new ArgumentNullException(nameof(neighbors));
            }

            float closestDist = Vector3.Distance(pos, neighbors[0]);
            int closest = 0;
            for (int i = 1; i < neighbors.Length; i++) {
                Vector3 n = neighbors[i];
                if (closestDist > Vector3.Distance(pos, n)) {
                    closestDist = Vector3.Distance(pos, n);
                    closest = i;
                }
            }
            return closest;
        }
    }
}
