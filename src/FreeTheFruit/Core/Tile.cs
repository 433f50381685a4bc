/*
 * Represents one board cell. Its display is loaded from a library template named after its type,
 * and fruit types get separate face and body clips. Game logic sets State and then calls
 * UpdateViewToState, which shows or hides the tile, picks the face animation and power-up overlay,
 * and plays the clearing animation whose end sets FlagForRemoval. A None tile loads no art and
 * ignores view updates.
 */
using System;
using System.Drawing;
using Millipede.Core;
using TK421;

namespace FreeTheFruit.Core {
	public class Tile : AppNode {
		/// <summary>
		/// The template key is the type name prefixed with Fruit or Tile. The fruit body stops on
		/// the frame labelled with the lower-case type name plus Line.
		/// </summary>
		public Tile(TileType type) {
			Type = type;

			if (type != TileType.None) {
				var templateKey = IsFruit ? "Fruit" : "Tile";
				displayObject = graphicsEngine.LibraryManager.LoadFromTemplate(templateKey + Type.ToString()) as AnimatedDisplayObject;
				View.AddChild(displayObject);

				if (IsFruit) {
					face = displayObject ["face"] as AnimatedDisplayObject;
					body = displayObject ["body"] as AnimatedDisplayObject;
					body.GotoAndStop(Type.ToString().ToLower()+"Line");
				}
			}

			UpdateViewToState(true);
		}

		public TileType Type { get; private set; }

		public Point Coordinates { get; set; }

		public TileState State { get; set; }

		public int RogueDirection { get; set; }

		public bool FlagForRemoval { get; private set; }

		#region View Handling

		/// <summary>
		/// Shared 50 by 50 square centred on the tile's origin.
		/// </summary>
		public static Rectangle HitBounds = new Rectangle(-25, -25, 50, 50);

		/// <summary>
		/// Colour for the anvil splat; fruit types without their own entry, such as Carrot or
		/// Pineapple, fall back to red.
		/// </summary>
		string GetSplatColourFrame() {
			switch(Type) {
			case TileType.Apple: return "splatGreen" ;
			case TileType.Banana: return "splatYellow";
			case TileType.Blueberry: return "splatBlue";
			case TileType.Orange: return "splatOrange";
			case TileType.Strawberry: return "splatRed";
			case TileType.Watermelon: return "splatPink";
			}

			return "splatRed";
		}

		bool IsFruit {
			get {
				return Type == TileType.Apple ||
					Type == TileType.Banana ||
					Type == TileType.Blueberry ||
					Type == TileType.Carrot ||
					Type == TileType.Orange ||
					Type == TileType.Pineapple ||
					Type == TileType.Strawberry ||
					Type == TileType.Watermelon;
			}
		}

		/// <summary>
		/// With lightsOn false, the tile is hidden through alpha, its power-up overlay is removed,
		/// and nothing else happens. Otherwise the state picks a face label, an overlay or a
		/// clearing animation; new and existing power-ups of one kind share the same overlay label.
		/// </summary>
		public void UpdateViewToState(bool lightsOn) {
			if(Type == TileType.None) {
				return; // Don't update view for destroyed tiles.
			}
			
			if(lightsOn) {
				if(IsFruit) {
					body.Alpha = 1;
				} else {
					displayObject.Alpha = 1;
				}
			} else {
				ClearPowerUpView();

				if(IsFruit) {
					body.Alpha = 0;
				} else {
					displayObject.Alpha = 0;
				}

				return;
			}

			var faceLabel = "faceIdleHappy";

			switch(State) {
			case TileState.Matched:
				faceLabel = "faceMatch";
				// Non-fruit tiles grow by a tenth while matched, and a matched tile with an
				// overlay switches it to the Supernova clip.
				View.Scale = IsFruit ? 1f : 1.1f;

				if(powerup != null) {
					SetPowerUpView("Supernova");
				}
				break;
			case TileState.MatchedDispose:
				if(IsFruit) {
					face.Visible = false;
					
					// The tile logic makes the tile disappear, so we just need to 
					// make the body do it's thing before we set the trigger.
					body.GotoAndPlay("fruitMatch", 0, (clip) => {
						FlagForRemoval = true;
					});
				} else {
					View.Scale = 1f;
					displayObject.GotoAndPlay("Matched", 0, (clip) => {
						FlagForRemoval = true;
					});
				}
				break;
			case TileState.SquishedByAnvil:
				displayObject.RemoveFromParent();

				// The splat replaces the tile art, which is removed first, and the end of the
				// splat animation marks the tile for removal.
				splat = graphicsEngine.LoadFromTemplate("LayerSplat") as AnimatedDisplayObject;
				View.AddChild(splat);
				ClearPowerUpView();

				splat.GotoAndPlay(GetSplatColourFrame(), 0, (clip) => {
					FlagForRemoval = true;
				});
				break;
			case TileState.NewBombPowerUp     : SetPowerUpView("BombPowerUp"); break;
			case TileState.NewColumnPowerUp   : SetPowerUpView("ColumnPowerUp"); break;
			case TileState.NewCrossPowerUp    : SetPowerUpView("CrossPowerUp"); break;
			case TileState.NewMagnetPowerUp   : SetPowerUpView("MagnetPowerUp"); break;
			case TileState.NewRowPowerUp      : SetPowerUpView("RowPowerUp"); break;
			case TileState.NewXCrossPowerUp   : SetPowerUpView("xPowerUp"); break;
			case TileState.BombPowerUp        : SetPowerUpView("BombPowerUp"); break;
			case TileState.ColumnPowerUp      : SetPowerUpView("ColumnPowerUp"); break;
			case TileState.CrossPowerUp       : SetPowerUpView("CrossPowerUp"); break;
			case TileState.MagnetPowerUp      : SetPowerUpView("MagnetPowerUp"); break;
			case TileState.RowPowerUp         : SetPowerUpView("RowPowerUp"); break;
			case TileState.XCrossPowerUp      : SetPowerUpView("xPowerUp"); break;
			case TileState.RoguePowerUp       : faceLabel = "faceRogueIdle"; break;
			case TileState.RoguePowerUpMoving : faceLabel = "faceRogueMove"; break;
			}

			if(IsFruit && previousState != State) {
				PlayFaceLabel(faceLabel);
			}
			previousState = State;
		}

		/// <summary>
		/// Plays the label. For the idle face it then restarts from a random frame within the
		/// label's frame count and plays to the label's end, after which the callback plays the
		/// idle label again.
		/// </summary>
		void PlayFaceLabel(string faceLabel) {
			face.GotoAndPlay(faceLabel, -1);
			
			if(faceLabel == "faceIdleHappy") {
				var idleFrames = face.TotalFramesForLabel (faceLabel);

				face.GotoAndPlay(face.StartFrame + MilliMath.RandomInt(idleFrames), face.StartFrame + idleFrames, 0, (obj) => {
					face.GotoAndPlay(faceLabel, -1);
				});
			}
		}

		/// <summary>
		/// Reacts only for fruit whose State is None. It sets the body's alpha from the light state
		/// and plays the react face before returning to idle.
		/// </summary>
		public void ShowMatchReaction(bool isLightOn) {
			if(IsFruit && State == TileState.None) {
				body.Alpha = isLightOn ? 1 : 0;
				face.GotoAndPlay("faceReact", 0, (obj) => {
					PlayFaceLabel("faceIdleHappy");
				});
			}
		}

		/// <summary>
		/// The overlay is created once and reused, and it is inserted as the first child. The clip
		/// only restarts when the label changes, so repeated updates do not reset it. Supernova
		/// plays with loops 0 and every other label with -1.
		/// </summary>
		void SetPowerUpView(string label) {
			if(powerup == null) {
				powerup = graphicsEngine.LibraryManager.LoadFromTemplate("LayerPowerUp") as AnimatedDisplayObject;
			}
			
			View.InsertChildAt(powerup, 0);

			var loops = label == "Supernova" ? 0 : -1;

			if(powerup.CurrentLabel != label) {
				powerup.GotoAndPlay(label, loops);
			}
		}

		void ClearPowerUpView() {
			if(powerup != null) {
				powerup.RemoveFromParent();
			}
		}

		#endregion

		AnimatedDisplayObject displayObject;
		
		#region Fruit Specific

		AnimatedDisplayObject body;
		AnimatedDisplayObject face;
		AnimatedDisplayObject splat;
		AnimatedDisplayObject powerup;

		TileState previousState = TileState.NewXCrossPowerUp;
		
		#endregion
	}
}
