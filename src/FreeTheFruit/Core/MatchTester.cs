/*
 * Scans a column-major tile grid for straight runs of three or more tiles of one type, can mark
 * those tiles matched, and turns matches into power-ups. The constructor does all the work in a
 * fixed order. It tests every row, then every column, so a tile in both a horizontal and a
 * vertical run is flagged twice and becomes a cross power-up on the second pass. It then gives row
 * or column power-ups to long runs, and finally sets off existing power-ups caught in a match,
 * whose blasts can catch and set off further ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Millipede.Core;

namespace FreeTheFruit.Core
{
	public class MatchTester
	{
		/// <summary>
		/// tiles is indexed [column][row] and must hold at least one column. When flagMatches is
		/// false the run tests leave tile states alone and triggered power-ups are not applied.
		/// </summary>
		public MatchTester (List<List<Tile>> testTiles, bool allowPowerUps, bool flagMatches = true, Tile movedTile = null)
		{
			tiles = testTiles;
			powerUpsEnabled = allowPowerUps;
			applyMatchedStates = flagMatches;
			userTile = movedTile;

			columnCount = tiles.Count;
			rowCount = tiles [0].Count;

			// Horizontal Tests
			for (int i = 0; i < rowCount; ++i) {
				IncrementalTest (Direction.Horizontal, i);
			}

			// Vertical Tests
			for (int i = 0; i < columnCount; ++i) {
				IncrementalTest (Direction.Vertical, i);
			}

			foreach (var matchedSet in matches) {
				// Runs longer than three earn a line power-up: a vertical run gets a column
				// power-up and a horizontal run gets a row power-up.
				if (powerUpsEnabled && matchedSet.Tiles.Count > 3) {
					var powerUpState = matchedSet.Direction == Direction.Vertical
						? TileState.NewColumnPowerUp : TileState.NewRowPowerUp;

					bool allMatched = true;
					bool randomise = true;

					// A set containing a tile already turned into a cross power-up at a run
					// crossing, or one holding an existing power-up, fails this check and gets no
					// line power-up.
					foreach (var tile in matchedSet.Tiles) {
						if (userTile != null && tile == userTile) {
							randomise = false;
						}

						if (tile.State != TileState.Matched) {
							allMatched = false;
							break;
						}
					}

					if (allMatched) {
						if (randomise) {
							// With no moved tile in the run, the tile at an index drawn by
							// MilliMath.RandomInt with bounds 1 and Count - 1 gets the power-up;
							// otherwise the tile the player moved gets it.
							matchedSet.Tiles [MilliMath.RandomInt (1, matchedSet.Tiles.Count - 1)].State = powerUpState;
						} else {
							userTile.State = powerUpState;
						}
					}
				}
			}

			// Triggering relies on the matched states set by the run tests, so it only runs when
			// flagging is on.
			if (applyMatchedStates && powerUpsEnabled) {
				ApplyTriggeredPowerUps ();
			}
		}

		public bool MatchesFound {
			get { return matches.Count > 0; }
		}

		public bool HasTriggeredPowerUps {
			get;
			private set;
		}

		/// <summary>
		/// Walks one row (horizontal) or one column (vertical) cell by cell, collecting consecutive
		/// tiles of equal type; None and Anvil tiles never extend a run. When the type changes, the
		/// finished run is validated and a new run starts with the current tile. For example, with
		/// Apple, Apple, Apple, Banana, Banana, the three apples are stored when the first banana
		/// arrives, and the two-banana tail is rejected after the loop.
		/// </summary>
		void IncrementalTest(Direction direction, int startGroupIndex)
		{
			int columnInc = direction == Direction.Vertical ? 0 : 1;
			int rowInc = direction == Direction.Vertical ? 1 : 0;

			int startColumn = direction == Direction.Vertical ? startGroupIndex : 0;
			int startRow = direction == Direction.Vertical ? 0 : startGroupIndex;

			// The fixed axis gets an end of index + 1, so the loop condition can only end on the
			// moving axis.
			int endColumn = direction == Direction.Vertical ? startGroupIndex + 1 : columnCount;
			int endRow = direction == Direction.Vertical ? rowCount : startGroupIndex + 1;
			
			var tempTile = tiles [startColumn] [startRow];
			
			TileType currentType = tempTile.Type;
			var currentMatch = new List<Tile>();
			
			while(startColumn < endColumn && startRow < endRow) {
				tempTile = tiles [startColumn] [startRow];
				
				if(tempTile.Type == currentType && tempTile.Type != TileType.None && tempTile.Type != TileType.Anvil) {
					currentMatch.Add(tempTile);
				} else {
					if(ValidateMatchedTiles(currentMatch, direction)) {
						matches.Add(new MatchedSet(){ Tiles = currentMatch, Direction = direction });
					}
					
					currentMatch = new List<Tile>();
					currentType = tempTile.Type;

					currentMatch.Add(tempTile);
				}
				
				startColumn += columnInc;
				startRow += rowInc;
			}
			
			// The trailing run is never closed by a type change, so it is checked here.
			if(ValidateMatchedTiles(currentMatch, direction)) {
				matches.Add(new MatchedSet(){ Tiles = currentMatch, Direction = direction });
			}
		}
		
		/// <summary>
		/// Accepts runs of three or more. When flagging is on, it flags each tile with
		/// makeCrossPowerUp true, which turns a tile already matched by an earlier run into a cross
		/// or X-cross power-up.
		/// </summary>
		bool ValidateMatchedTiles(List<Tile> currentMatch, Direction direction) {
			if(currentMatch.Count < 3) {
				return false;
			}
			
			if(applyMatchedStates) {
				foreach(var tile in currentMatch) {
					FlagTileAsMatched(tile, true);
				}
			}

			return true;
		}

		/// <summary>
		/// With power-ups off, a tile just becomes Matched. Otherwise an existing power-up keeps
		/// its state and is queued once for triggering, and a rogue tile becomes a new magnet
		/// power-up. A tile already Matched becomes a cross or X-cross power-up, chosen by
		/// MilliMath.RandomInt(0, 2), when makeCrossPowerUp is set. Any other state becomes
		/// Matched.
		/// </summary>
		void FlagTileAsMatched(Tile matchedTile, bool makeCrossPowerUp) {
			if(!powerUpsEnabled) {
				matchedTile.State = TileState.Matched;
				return;
			}

			bool powerUpTriggered = false;

			switch(matchedTile.State) {
			case TileState.ColumnPowerUp: powerUpTriggered = true; break;
			case TileState.RowPowerUp   : powerUpTriggered = true; break;
			case TileState.CrossPowerUp : powerUpTriggered = true; break;
			case TileState.XCrossPowerUp: powerUpTriggered = true; break;
			case TileState.BombPowerUp: powerUpTriggered = true; break;
			case TileState.MagnetPowerUp: powerUpTriggered = true; break;
			case TileState.RoguePowerUp : matchedTile.State = TileState.NewMagnetPowerUp; break;
			case TileState.Matched      :
				if(makeCrossPowerUp) {
					matchedTile.State = MilliMath.RandomInt(0, 2) == 0 ? TileState.NewCrossPowerUp : TileState.NewXCrossPowerUp;
				}
				break;
			default: matchedTile.State = TileState.Matched; break;
			}

			if(powerUpTriggered && !triggeredPowerUps.Contains(matchedTile)) {
				triggeredPowerUps.Add(matchedTile);
			}
		}

		/// <summary>
		/// Sets off power-ups in rounds. Each round works on a copy of the queue and clears the
		/// queue first, so power-up tiles hit by those blasts are queued for the next round. The
		/// loop stops once a round queues nothing.
		/// </summary>
		void ApplyTriggeredPowerUps() {
			var powerUps = triggeredPowerUps.GetRange(0, triggeredPowerUps.Count);
			
			while(powerUps.Count > 0) {
				HasTriggeredPowerUps = true;

				triggeredPowerUps.Clear ();
				
				foreach(var tile in powerUps) {
					TriggerPowerUp(tile);
				}

				powerUps = triggeredPowerUps.GetRange (0, triggeredPowerUps.Count);
			}
		}

		/// <summary>
		/// A magnet flags every tile on the board of its own type. The other kinds build step
		/// directions: eight single steps for a bomb, and rays to the board edge for row, column,
		/// cross and X-cross. The source tile ends as Matched, a state that has no rules, so firing
		/// it again does nothing.
		/// </summary>
		void TriggerPowerUp(Tile tile) {
			if (tile.State == TileState.MagnetPowerUp) {
				for (var c = 0; c < columnCount; ++c) {
					for (var r = 0; r < rowCount; ++r) {
						var compareTile = tiles [c] [r];
						if (compareTile.Type == tile.Type) {
							FlagTileAsMatched (tiles [c] [r], false);
						}
					}
				}
			} else {
				var rules = new List<PowerUpLoopRules> ();

				switch (tile.State) {
				case TileState.BombPowerUp:
					rules.Add (new PowerUpLoopRules () { Direction = new Point (-1, -1), IsRecursive = false });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (0, -1), IsRecursive = false });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (1, -1), IsRecursive = false });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (1, 0), IsRecursive = false });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (1, 1), IsRecursive = false });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (0, 1), IsRecursive = false });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (-1, 1), IsRecursive = false });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (-1, 0), IsRecursive = false });
					break;
				case TileState.RowPowerUp:
					rules.Add (new PowerUpLoopRules () { Direction = new Point (-1, 0), IsRecursive = true });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (1, 0), IsRecursive = true });
					break;
				case TileState.ColumnPowerUp:
					rules.Add (new PowerUpLoopRules () { Direction = new Point (0, -1), IsRecursive = true });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (0, 1), IsRecursive = true });
					break;
				case TileState.CrossPowerUp:
					rules.Add (new PowerUpLoopRules () { Direction = new Point (-1, 0), IsRecursive = true });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (1, 0), IsRecursive = true });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (0, -1), IsRecursive = true });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (0, 1), IsRecursive = true });
					break;
				case TileState.XCrossPowerUp:
					rules.Add (new PowerUpLoopRules () { Direction = new Point (-1, -1), IsRecursive = true });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (1, -1), IsRecursive = true });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (1, 1), IsRecursive = true });
					rules.Add (new PowerUpLoopRules () { Direction = new Point (-1, 1), IsRecursive = true });
					break;
				}

				foreach (var rule in rules) {
					ApplyPowerUpRuleToTile (tile, rule);
				}
			}

			tile.State = TileState.Matched;
		}
		
		/// <summary>
		/// Points are (column, row) steps from tile.Coordinates, which must match the tile's place
		/// in the grid. A recursive rule keeps stepping until it leaves the board. For example, a
		/// row power-up at column 2 of six flags columns 1 and 0 going left, and columns 3, 4 and 5
		/// going right.
		/// </summary>
		void ApplyPowerUpRuleToTile(Tile tile, PowerUpLoopRules rule) {
			var nextX = tile.Coordinates.X + rule.Direction.X;
			var nextY = tile.Coordinates.Y + rule.Direction.Y;
			
			if(nextX >= 0 && nextX < columnCount && nextY >= 0 && nextY < rowCount) {
				FlagTileAsMatched(tiles[nextX][nextY], false);
				
				if(rule.IsRecursive) {
					ApplyPowerUpRuleToTile(tiles[nextX][nextY], rule);
				}
			}
		}

		/// <summary>
		/// Looks only at runs found by the scans, not at tiles caught by power-up blasts.
		/// </summary>
		public bool GetIsTileInMatchedSet(Tile tile) {
			foreach(var set in matches) {
				if(set.Tiles.Contains(tile)) {
					return true;
				}
			}
			return false;
		}
		
		List<MatchedSet> matches = new List<MatchedSet>();
		/// <summary>
		/// Queue filled by FlagTileAsMatched and drained in rounds by ApplyTriggeredPowerUps.
		/// </summary>
		List<Tile> triggeredPowerUps = new List<Tile>();
		List<List<Tile>> tiles;
		
		int columnCount;
		int rowCount;
		
		bool powerUpsEnabled;
		Tile userTile;
		bool applyMatchedStates;
	}

	public class MatchedSet
	{
		public Direction Direction { get; set; }

		public List<Tile> Tiles { get; set; }
	}

	/// <summary>
	/// One step direction for a power-up blast, in (column, row) units, and whether to repeat it up
	/// to the board edge.
	/// </summary>
	public class PowerUpLoopRules
	{
		public Point Direction { get; set; }
		public bool IsRecursive { get; set; }
	}
}
