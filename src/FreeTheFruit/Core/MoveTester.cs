/*
 * Finds which tiles could make a match if swapped one step left, right, up or down, and sorts them
 * into skull tiles and all others. The constructor does the whole scan, trying each swap in the
 * grid and undoing it, so the properties and GetAMoveableTile only read the two lists it fills.
 */
using System.Collections.Generic;
using System.Drawing;
using Millipede.Core;

namespace FreeTheFruit.Core
{
	public class MoveTester
	{
		private List<List<Tile>> tiles;
		private int columnCount;
		private int rowCount;

		private List<Tile> moveableFriendlies = new List<Tile>();
		private List<Tile> moveableEnemies = new List<Tile>();

		public MoveTester(List<List<Tile>> testTiles)
		{
			tiles = testTiles;

			columnCount = tiles.Count;
			// The grid is indexed tiles[x][y] and the row count comes from the first column only,
			// so the grid must be non-empty and every column the same length.
			rowCount = tiles[0].Count;

			for (var i = 0; i < tiles.Count; i++)
			{
				for (var j = 0; j < tiles[i].Count; j++)
				{
					Tile tile = tiles[i][j];
					if (tile.Type != TileType.Empty && tile.Type != TileType.Anvil)
					{
						// Directions are tried in order and the first that makes a match adds the
						// tile, so each tile is added at most once.
						if (TestMoveMakesAMatch(tile, -1, 0))
						{
							AddMoveableTile(tile);
						}
						else if (TestMoveMakesAMatch(tile, 1, 0))
						{
							AddMoveableTile(tile);
						}
						else if (TestMoveMakesAMatch(tile, 0, -1))
						{
							AddMoveableTile(tile);
						}
						else if (TestMoveMakesAMatch(tile, 0, 1))
						{
							AddMoveableTile(tile);
						}
					}
				}
			}
		}

		public bool IsMovePossible => moveableFriendlies.Count > 0 || moveableEnemies.Count > 0;

		public bool IsOnlyEnemyMovePossible => moveableFriendlies.Count == 0 && moveableEnemies.Count > 0;

		private void AddMoveableTile(Tile moveTile)
		{
			if (moveTile.Type == TileType.Skull)
			{
				moveableEnemies.Add(moveTile);
			}
			else
			{
				moveableFriendlies.Add(moveTile);
			}
		}

		private bool TestMoveMakesAMatch(Tile movingTile, int directionX, int directionY)
		{
			Point movingCoords = movingTile.Coordinates;
			int newX = movingCoords.X + directionX;
			int newY = movingCoords.Y + directionY;

			// A swap off the board fails here; for example, a tile at x 0 moved by -1 gives newX
			// -1.
			if (newX < 0 || newX >= columnCount)
				return false;
			if (newY < 0 || newY >= rowCount)
				return false;

			Tile swopTile = tiles[newX][newY];
			Point swopCoords = swopTile.Coordinates;

			// Swop tiles
			tiles[swopCoords.X][swopCoords.Y] = movingTile;
			// The swap writes through each tile's Coordinates, so they must match its place in
			// tiles.
			tiles[movingCoords.X][movingCoords.Y] = swopTile;

			// Test for any match
			var matchTester = new MatchTester(tiles, false, false, null);

			// Undo tile swop
			tiles[movingCoords.X][movingCoords.Y] = movingTile;
			// Both cells are restored because the grid is the caller's own list.
			tiles[swopCoords.X][swopCoords.Y] = swopTile;

			// Only a match that includes the moved tile counts, and it is read after the undo, so
			// MatchTester must already have found its matches when it was built.
			return matchTester.GetIsTileInMatchedSet(movingTile);
		}

		public Tile GetAMoveableTile()
		{
			if (!IsMovePossible)
				return null;

			// Skull tiles are offered only when no friendly move exists.
			List<Tile> moveables = moveableFriendlies;
			if (moveableFriendlies.Count == 0)
				moveables = moveableEnemies;

			return moveables[MilliMath.RandomInt(moveables.Count)];
		}
	}
}
