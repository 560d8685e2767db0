/*
 * Builds a new Scene in each test, plays commands through Do and Run as the console start does,
 * and checks the text of Screen, the Antennas tiles and the scene's panels. Play insists that each
 * command is accepted and runs a second of frames after it, so coroutines and the play-time
 * counter advance between commands. Tests that need finer timing call Do and Run themselves. Later
 * facts go around the commands: they reset fields with Scene.Load, start a viewer coroutine or
 * work on the viewer's tile data directly.
 */
using HexGame.Example;
using UnityEngine;
using Xunit;

namespace HexGame.Tests
{
    /// <summary>
    /// Each job through the start's scene and player loop, then the rules the jobs rest on.
    /// Pixel (150, 125) is the corner (0.5, 0.25), placement cell (1, 1); pixel (200, 150) is the
    /// corner (1, 0.5), placement cell (2, 2).
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// The Antennas cell shared by hexes (0,0), (1,0) and (0,1).
        /// </summary>
        private static readonly Vector3Int Corner = new(1, 1, 0);
        /// <summary>
        /// Shared by hexes (1,0), (0,1) and (1,1).
        /// </summary>
        private static readonly Vector3Int RightCorner = new(2, 2, 0);

        /// <summary>Plays the commands as the start does, each followed by a second of frames.</summary>
        private static Scene Play(int level, params string[] commands)
        {
            var scene = new Scene(level);
            foreach (var command in commands)
            {
                // The command is the failure message, so a rejected command names itself.
                Assert.True(scene.Do(command), command);
                scene.Run();
            }

            return scene;
        }

        /// <summary>
        /// The scene puts the background on every board corner, so a board corner never gives null
        /// here.
        /// </summary>
        private static string Antenna(Scene scene, Vector3Int cell) => scene.Antennas.GetTile(cell).name;

        [Fact]
        public void StartLevelLoadsStockAndTarget()
        {
            var screen = Play(2).Screen();

            // Level 2 wants one yellow and one red on (0,1), hence Tile011 labelled "2"; it wants
            // red alone on (1,1), hence Tile010.
            Assert.Contains("(0, 1, 0): player Tile000 \"\", target Tile011 \"2\"", screen);
            Assert.Contains("(1, 1, 0): player Tile000 \"\", target Tile010 \"1\"", screen);
            Assert.Contains("stock: yellow 1, red 1, blue 0", screen);
        }

        [Fact]
        public void PlaceByMouseAndByTouchCountsOnTheThreeTilesOfTheCorner()
        {
            // Pixel (152, 127) is world (0.52, 0.27), which by floor is still cell (1, 1), so the
            // tap need not hit the corner exactly.
            var scene = Play(2, "select yellow", "click 152 127", "select red", "touch 200 150");
            var screen = scene.Screen();

            Assert.Equal("AntennaYellow", Antenna(scene, Corner));
            Assert.Equal("AntennaRed", Antenna(scene, RightCorner));
            // (0,0) touches only the yellow corner and (1,1) only the red one, while (0,1) touches
            // both.
            Assert.Contains("(0, 0, 0): player Tile001 \"1\"", screen);
            Assert.Contains("(0, 1, 0): player Tile011 \"2\"", screen);
            Assert.Contains("(1, 1, 0): player Tile010 \"1\"", screen);
            Assert.Contains("stock: yellow 0, red 0", screen);
            Assert.Contains("ClickSound played", screen);
        }

        [Fact]
        public void SwapGivesTheOldAntennaBackAndSameColourTakesItBack()
        {
            // The second tap swaps yellow for red on the same corner; the third, with red still
            // selected, takes the red antenna back.
            var scene = Play(2, "select yellow", "click 150 125", "select red", "click 150 125");

            Assert.Equal("AntennaRed", Antenna(scene, Corner));
            var screen = scene.Screen();
            Assert.Contains("(0, 0, 0): player Tile010 \"1\"", screen);
            Assert.Contains("stock: yellow 1, red 0", screen);

            scene.Do("click 150 125");
            scene.Run();
            Assert.Equal("Background", Antenna(scene, Corner));
            screen = scene.Screen();
            Assert.Contains("(0, 0, 0): player Tile000 \"\"", screen);
            Assert.Contains("stock: yellow 1, red 1", screen);
        }

        [Fact]
        public void WinOpensTheCompletedDialogAfterHalfASecondAndStopsTheCounter()
        {
            var scene = Play(1, "select yellow");
            scene.Do("click 152 127");
            // Level 1's target is exactly this yellow corner, so the tap wins. At 0.4 s the
            // overlay is up but the dialog is not, and it appears by 0.6 s.
            scene.Run(0.4f);

            Assert.True(scene.Overlay.activeSelf);
            Assert.False(scene.CompletedDialog.activeSelf);

            scene.Run(0.2f);
            var screen = scene.Screen();
            Assert.Contains("played: ClickSound played, Animal triggered Success, WinParticles played, WinSound played",
                screen);
            Assert.Contains("open: Overlay, CompletedDialog" + Environment.NewLine, screen);
            scene.Run();
            // A further second leaves the time at 0.0, because the count never advanced after the
            // winning tap.
            Assert.Contains("play time: 0.0", scene.Screen());
        }

        [Theory]
        [InlineData("saveMapToSO")]
        [InlineData("levels")]
        public void WinNeedsNeitherTheSaveAssetNorTheLevelList(string unassigned)
        {
            var scene = new Scene(1);
            // Load with null empties the viewer field named by the case before the winning tap.
            Scene.Load(scene.Viewer, (unassigned, null));

            scene.Do("select yellow");
            scene.Do("click 150 125");
            scene.Run();
            Assert.True(scene.CompletedDialog.activeSelf);
        }

        [Fact]
        public void LastLevelFinishesWithTheFinishDialogAndSound()
        {
            // Level 2 is the last in the list, so meeting its target plays the finish sound
            // instead of the win sound.
            var screen = Play(2, "select yellow", "click 150 125", "select red", "click 200 150").Screen();

            Assert.Contains("FinishSound played", screen);
            Assert.DoesNotContain("WinSound", screen);
            Assert.Contains("open: Overlay, FinishDialog" + Environment.NewLine, screen);
        }

        [Fact]
        public void FailOpensTheRetryDialog()
        {
            var scene = Play(1);
            // Starts the viewer's dialog coroutine on its fail path; one second of frames lets it
            // finish.
            scene.Viewer.StartCoroutine(scene.Viewer.ShowCompletedDialog(false));
            scene.Run();
            var screen = scene.Screen();

            Assert.Contains("played: Animal triggered Sad, FailSound played", screen);
            Assert.Contains("open: Overlay, RetryDialog" + Environment.NewLine, screen);
        }

        [Fact]
        public void PlayTimeCountsFromTheFirstAcceptedTap()
        {
            // With the menu open, the tap at world (-1, -1) is not accepted and the time stays
            // 0.0. With the menu closed, the same off-board tap starts the count, and 60 frames of
            // 1/60 s read 1.0.
            var scene = Play(1, "menu", "click 0 0");
            Assert.Contains("play time: 0.0", scene.Screen());

            scene.Do("menu");
            scene.Do("click 0 0");
            scene.Run();
            Assert.Contains("play time: 1.0", scene.Screen());
        }

        [Fact]
        public void SavedLevelIsReadBackAsTheTargetWhenNoLevelIsGiven()
        {
            var scene = Play(2, "select yellow", "click 150 125", "save");

            // Map.size over cells (0,0) to (1,1) is (2, 2, 1). The yellow corner counts on (0,0),
            // (0,1) and (1,0), the first three cells in Board order.
            Assert.Equal(new Vector3Int(2, 2, 1), scene.SaveAsset.mapSize);
            Assert.Equal(Scene.Board, scene.SaveAsset.tile.Select(tile => tile.cellCoords));
            Assert.Equal(new[] { 1, 1, 1, 0 }, scene.SaveAsset.tile.Select(tile => tile.yellowTiles));

            // Empties the viewer's levels and level fields, so the reset target comes from the
            // saved asset, and only yellow targets show.
            Scene.Load(scene.Viewer, ("levels", null), ("level", null));
            scene.Viewer.ResetData();
            var screen = scene.Screen();
            Assert.Contains("(0, 1, 0): player Tile000 \"\", target Tile001 \"1\"", screen);
            Assert.Contains("(1, 1, 0): player Tile000 \"\", target Tile000 \"\"", screen);
        }

        [Fact]
        public void KeyboardMarkerMovesToTheNextCornerAndPlaces()
        {
            // The marker starts on Corner at (0.5, 0.25), and one second brings it to (1, 0.5).
            var scene = Play(1, "right");
            Assert.Equal(new Vector3(1, 0.5f, 0), scene.Player.transform.position);

            scene.Do("left");
            scene.Run();
            // Place changes the tile with no frames run; (1,0) is one of Corner's three hexes.
            scene.Do("place");
            Assert.Equal("AntennaYellow", Antenna(scene, Corner));
            Assert.Contains("(1, 0, 0): player Tile001 \"1\"", scene.Screen());
        }

        [Fact]
        public void ResetPutsTheBackgroundBackAndReloadsTheLevel()
        {
            var scene = Play(2, "select yellow", "click 150 125");
            // Placement.ResetData alone restores the corner. The keyboard place then puts yellow
            // there again, since the marker still stands on Corner.
            scene.Placement.ResetData();
            Assert.Equal("Background", Antenna(scene, Corner));

            scene.Do("place");
            Assert.Equal("AntennaYellow", Antenna(scene, Corner));
            scene.Player.ResetData();
            Assert.Equal("Background", Antenna(scene, Corner));

            // The command runs all three ResetData calls and restores level 2's stock.
            scene.Do("reset");
            var screen = scene.Screen();
            Assert.Contains("(0, 1, 0): player Tile000 \"\"", screen);
            Assert.Contains("stock: yellow 1, red 1", screen);
        }

        [Fact]
        public void TileCountsClampAtZeroAndTheMaskShowsEachColour()
        {
            var tile = new MapViewer.TilesData(new GameObject());
            // Taking red from a tile that has none leaves red at 0, while yellow rises to 1.
            tile.ApplyChange(AntennaTypes.Red, AntennaTypes.Yellow);
            Assert.Equal((1, 0), (tile.YellowCount, tile.RedCount));

            tile.ApplyChange(AntennaTypes.None, AntennaTypes.Blue);
            // The mask bits are yellow 1, red 2 and blue 4, so yellow with blue gives 5, and Sum
            // counts both.
            Assert.Equal(0b101, tile.GetViewTileIndex());
            Assert.Equal(2, tile.Sum);
        }

        [Fact]
        public void WinNeedsEqualTotalsAndEqualColours()
        {
            var scene = Play(1);

            void Count(int yellow, int red)
            {
                // Take(3) picks (0,0), (0,1) and (1,0), level 1's target cells; (1,1) stays at 0.
                foreach (var cell in Scene.Board.Take(3))
                {
                    scene.Viewer.m_tilesData[cell.x, cell.y].YellowCount = yellow;
                    scene.Viewer.m_tilesData[cell.x, cell.y].RedCount = red;
                }

                // The position is off the board and the change is None to None, so the result
                // check sees only the counts set above.
                scene.Viewer.UpdateResult(new Vector3(9, 9, 0), AntennaTypes.None, AntennaTypes.None);
                scene.Run();
            }

            // Two yellow per cell differs in total from the target of one; one red matches the
            // total but not the colour; one yellow matches both.
            Count(2, 0);
            Assert.False(scene.Overlay.activeSelf);
            Count(0, 1);
            Assert.False(scene.Overlay.activeSelf);
            Count(1, 0);
            Assert.True(scene.CompletedDialog.activeSelf);
        }

        [Fact]
        public void TapSnapsToACornerOnlyWithinHalfACellWidth()
        {
            // Pixel (100, 100) is world (0, 0), the centre of hex (0,0), 0.5 from each of its
            // corners. Nothing is placed and the stock stays.
            var scene = Play(1, "select yellow", "click 100 100");
            Assert.Contains("stock: yellow 1", scene.Screen());

            // Pixel (100, 110) is world (0, 0.1), 0.4 from the top corner (0, 0.5), which is cell
            // (0, 2).
            scene.Do("click 100 110");
            Assert.Equal("AntennaYellow", Antenna(scene, new Vector3Int(0, 2, 0)));
        }

        [Fact]
        public void TapsOffTheBoardWithTheMenuOpenOrOutOfStockChangeNothing()
        {
            // Neither the off-board tap nor the tap with the menu open plays the click sound.
            var scene = Play(1, "select yellow", "click 0 0", "menu", "click 150 125");
            Assert.DoesNotContain("ClickSound", scene.Screen());

            scene.Do("menu");
            // Level 1 gives no red antennas, so the red tap finds no stock.
            scene.Do("select red");
            scene.Do("click 150 125");
            Assert.Equal("Background", Antenna(scene, Corner));
            Assert.Contains("stock: yellow 1, red 0", scene.Screen());
        }

        [Fact]
        public void PlayerIgnoresInputThatIsNotPerformedOrComesWhileMoving()
        {
            var scene = Play(1);
            // default has performed false, so both calls are ignored.
            scene.Player.MoveRight(default);
            scene.Player.Place(default);
            scene.Run();
            Assert.Equal(new Vector3(0.5f, 0.25f, 0), scene.Player.transform.position);
            Assert.Equal("Background", Antenna(scene, Corner));

            scene.Do("right");
            // Place and up arrive while the marker is still moving right and are ignored; after a
            // second it stands at (1, 0.5).
            scene.Do("place");
            scene.Do("up");
            scene.Run();
            Assert.Equal(new Vector3(1, 0.5f, 0), scene.Player.transform.position);
            Assert.Equal("Background", Antenna(scene, Corner));
        }

        [Fact]
        public void TileNamesGiveTheirAntennaColour()
        {
            Assert.Equal(AntennaTypes.Red, AntennaTypesHelper.GetAntennaTypeFromTileName("AntennaRed"));
            Assert.Equal(AntennaTypes.None, AntennaTypesHelper.GetAntennaTypeFromTileName("Background"));
        }
    }
}
