/*
 * Moves a marker across a tilemap in response to input actions and cycles the tile under it
 * through a fixed list. Each move handler tries a short list of cell offsets in order and glides
 * to the first one that holds a tile. The glide runs in a coroutine, and while it runs, new moves
 * and placements are blocked. Place swaps the current tile for the next one in m_Tiles and reports
 * the antenna types named by the old and new tiles to MapViewer.UpdateResult at the marker's
 * position.
 */
using UnityEngine.Tilemaps;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace HexGame
{
    public class Player : MonoBehaviour
    {
        [SerializeField] private Tilemap m_TileMap;

        [SerializeField] private MapViewer m_MapViewer;

        [Header("Move")]
        [SerializeField, Min(0.001f)] private float m_MoveDuration = 0.2f;
        [SerializeField] private AnimationCurve m_MoveCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [Header("Placement")]
        [SerializeField] private List<Tile> m_Tiles = new List<Tile>();

        private Coroutine m_moveCoroutine;

        /// <summary>
        /// Tries offsets (-1,1), (-2,-1), (-2,1) and then (-1,-1), taking the first cell that has a
        /// tile; if none does, the marker stays. Only the performed phase of the action moves it.
        /// </summary>
        public void MoveLeft(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (IsMoving)
            {
                return;
            }

            Vector3Int currentPosition = m_TileMap.WorldToCell(transform.position);
            Vector3Int target = currentPosition + new Vector3Int(-1, 1, 0);
            if (!m_TileMap.HasTile(target))
            {
                target = currentPosition + new Vector3Int(-2, -1, 0);
                if (!m_TileMap.HasTile(target))
                {
                    target = currentPosition + new Vector3Int(-2, 1, 0);
                    if (!m_TileMap.HasTile(target))
                    {
                        target = currentPosition + new Vector3Int(-1, -1, 0);
                        if (!m_TileMap.HasTile(target))
                        {
                            return;
                        }
                    }
                }
            }
            

            MoveTo(m_TileMap.CellToWorld(target));
        }

        /// <summary>
        /// Mirror of MoveLeft with positive x: tries (1,1), (2,-1), (2,1) and then (1,-1).
        /// </summary>
        public void MoveRight(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }
            
            if (IsMoving)
            {
                return;
            }

            Vector3Int currentPosition = m_TileMap.WorldToCell(transform.position);
            Vector3Int target = currentPosition + new Vector3Int(1, 1, 0);
            
            if (!m_TileMap.HasTile(target))
            {
                target = currentPosition + new Vector3Int(2, -1, 0);
                
                if (!m_TileMap.HasTile(target))
                {
                    target = currentPosition + new Vector3Int(2, 1, 0);
                    
                    if (!m_TileMap.HasTile(target))
                    {
                        target = currentPosition + new Vector3Int(1, -1, 0);
                        
                        if (!m_TileMap.HasTile(target))
                        {
                            return;
                        }
                    }
                }
            }
            MoveTo(m_TileMap.CellToWorld(target));
        }

        /// <summary>
        /// Tries two rows up, then four, so a single empty cell above is jumped over.
        /// </summary>
        public void MoveUp(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }
            
            if (IsMoving)
            {
                return;
            }

            Vector3Int currentPosition = m_TileMap.WorldToCell(transform.position);
            Vector3Int target = currentPosition + new Vector3Int(0, 2, 0);
            if (!m_TileMap.HasTile(target))
            {
                target = currentPosition + new Vector3Int(0, 4, 0);
                if (!m_TileMap.HasTile(target))
                {
                    return;
                }
            }

            MoveTo(m_TileMap.CellToWorld(target));
        }

        /// <summary>
        /// Same as MoveUp, going downward.
        /// </summary>
        public void MoveDown(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }
            
            if (IsMoving)
            {
                return;
            }
            
            Vector3Int currentPosition = m_TileMap.WorldToCell(transform.position);
            Vector3Int target = currentPosition + new Vector3Int(0, -2, 0);
            if (!m_TileMap.HasTile(target))
            {
                target = currentPosition + new Vector3Int(0, -4, 0);
                if (!m_TileMap.HasTile(target))
                {
                    return;
                }
            }

            MoveTo(m_TileMap.CellToWorld(target));
        }


        public void Place(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (IsMoving)
            {
                return;
            }
            
            Vector3Int currentPosition = m_TileMap.WorldToCell(transform.position);

            if (!CanPlaceOneAtPosition(currentPosition))
            {
                return;
            }

            TileBase currentTile = m_TileMap.GetTile(currentPosition);
            // The next tile in the cycle is found by the current tile's name.
            Tile placementTile = GetPlacementTile(currentTile.name);
            m_TileMap.SetTile(currentPosition, placementTile);

            // Update
            AntennaTypes removed = AntennaTypesHelper.GetAntennaTypeFromTileName(currentTile.name);
            AntennaTypes added = AntennaTypesHelper.GetAntennaTypeFromTileName(placementTile.name);
            // Reported at the marker's world position, around which MapViewer samples three cells.
            m_MapViewer.UpdateResult(transform.position, removed, added);
        }

        private bool CanPlaceOneAtPosition(Vector3Int pos)
        {
            return m_TileMap.HasTile(pos);
        }

        /// <summary>
        /// Finds the current tile by name and returns the one after it, wrapping at the end. With
        /// four tiles, index 3 wraps to 0. A name not in the list gives -1 + 1 = 0, the first tile.
        /// </summary>
        private Tile GetPlacementTile(string currentTileName)
        {
            int currentTileIndex = m_Tiles.FindIndex(tile => tile.name == currentTileName);
            int newTileIndex = (currentTileIndex + 1) % m_Tiles.Count;
            return m_Tiles[newTileIndex];
        }

        /// <summary>
        /// A running move coroutine is the only busy state; MoveCoroutine clears it when it
        /// finishes.
        /// </summary>
        private bool IsMoving => m_moveCoroutine != null;

        private void MoveTo(Vector3 to)
        {
            if (IsMoving)
            {
                StopCoroutine(m_moveCoroutine);
            }

            m_moveCoroutine = StartCoroutine(MoveCoroutine(to));
        }

        /// <summary>
        /// Advances t by frame time divided by m_MoveDuration and eases the position through
        /// m_MoveCurve. It draws one more frame once t reaches 1, then stops. With 0.2 s at 60
        /// frames per second, t grows by about 0.083 per frame, so a move takes about 12 frames.
        /// </summary>
        private IEnumerator MoveCoroutine(Vector3 to)
        {
            Vector3 from = transform.position;
            float t = 0;

            while (true)
            {
                transform.position = Vector3.Lerp(from, to, m_MoveCurve.Evaluate(t));

                if (t >= 1)
                {
                    break;
                }

                yield return null;
                // Added after the yield, so the first frame is drawn at exactly t 0.
                t += Time.deltaTime / m_MoveDuration;
            }

            m_moveCoroutine = null;
        }
        
        /// <summary>
        /// Sets every tiled cell to m_Tiles[0].
        /// </summary>
        [ContextMenu("Reset Data")]
        public void ResetData()
        {
            Tile backgroundTile = m_Tiles[0];

            Vector3Int size = m_TileMap.size;
            
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    var cellPosition = ArrayIndexToCellPosition(new Vector3Int(x, y, 0));
                    if (m_TileMap.HasTile(cellPosition))
                    {
                        m_TileMap.SetTile(cellPosition, backgroundTile);
                    }
                }
            }
        }
        
        
        
        private Vector3Int CellPositionToArrayIndex(Vector3Int cellPosition)
        {
            return cellPosition - m_TileMap.origin;
        }

        private Vector3Int ArrayIndexToCellPosition(Vector3Int arrayIndex)
        {
            return arrayIndex + m_TileMap.origin;
        }
    }
}
