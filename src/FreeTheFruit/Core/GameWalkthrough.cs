/*
 * Runs a scripted match-three tutorial, either the round-one lessons or the boss lessons, and then
 * opens the real game scene. The constructor fills an ordered list of steps. Begin builds the
 * scene and starts ShowNextStep, which always works on the first entry of that list. Each step
 * finishes through OnStepComplete, which removes that entry and either shows the next step or
 * calls StartOutro. A tap finishes a Tap step through onTouchDown; a Match step finishes after one
 * swipe that makes a match, which runs MoveTile, then PlayMatchSequence, then DropTiles. The
 * health-bar textures are rebuilt in Update whenever UpdateUI has set one of the redraw flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Millipede.Core;
using OpenTK;
using TK421;

namespace FreeTheFruit.Core
{
	/// <summary>
	/// Scene node for the tutorial. The bossTutorial flag given to the constructor decides which
	/// step list, UI clip and scripted demos are used.
	/// </summary>
	public class GameWalkthrough : FreeTheFruitAppNode
	{
		#region Constants

		/// <summary>
		/// Besides being a public size constant, ClearTiles uses this value as its delay in frames
		/// before it removes the shrunken tiles.
		/// </summary>
		public const int PADDING = 16;
		/// <summary>
		/// A drag must be longer than this many units before onTouchMove turns it into a swap.
		/// </summary>
		public const int TILE_SIZE = 38;

		public const float TILE_TWEEN_OUT_DURATION = 0.4f;
		private const float TILE_TWEEN_OUT_DELAY = 0.1f;
		
		private const float NEW_TILE_DROP_DURATION = 0.5f;
		private const float NEW_TILE_DROP_DELAY = 0.1f;

		private const float TILE_DROP_DELAY = 0;
		private const float TILE_DROP_DURATION = 0.4f;

		/// <summary>
		/// Number of frames that a Match step can stay touch-enabled before Update starts
		/// ShowMoveHint.
		/// </summary>
		private const int HINT_TIMEOUT = 240;

		#endregion

		#region Fields

		private DisplayObject sceneLayer;
		private DisplayObject sceneBoxes;
		private DisplayObject sceneBossBG;
		private AnimatedDisplayObject tutorialMessaging;
		private Block1138DisplayObject tutorialOverlay;
		private Block1138DisplayObject sceneMask;

		private Block1138DisplayObject lightsOutSceneOverlay;
		private Block1138DisplayObject lightsOutGameOverlay;

		private AnimatedDisplayObject mangoMan;
		private AnimatedDisplayObject boss;

		/// <summary>
		/// The board in column-major order: tiles[x][y] is column x, row y. Every column is
		/// expected to have the same length, because several loops bound y by tiles[0].Count.
		/// </summary>
		private List<List<Tile>> tiles = new List<List<Tile>>();
		private DisplayObject tileLayer;
		private DisplayObject tileBackgroundLayer;
		private DisplayObject bgFruitRearMound;
		private DisplayObject bgFruitFrontMound;
		private TouchArea touchArea;
		/// <summary>
		/// Tile picked up by onTouchDown. It is cleared on touch up and on cancel, and onTouchMove
		/// ignores movement while it is null.
		/// </summary>
		private Tile draggedTile;

		private int health;
		private int healthMax;

		/// <summary>
		/// Shield capacity. shieldHealth absorbs damage before health does, and UpdateUI divides by
		/// this value to size the shield bar.
		/// </summary>
		private int shieldHealthMax = 10;
		private float shieldHealth;

		private DisplayObject uiClip;
		private DisplayObject enemyHealthBar;
		private DisplayObject enemyHealthLayer;
		private DisplayObject healthBar;
		private DisplayObject playerHealthLayer;
		private DisplayObject shieldBar;
		private DisplayObject playerShieldLayer;

		private NumberField limitField;
		private NumberField target1Field;
		private NumberField target2Field;

		/// <summary>
		/// Running totals of matched tiles of each kind across the steps. They are passed to
		/// UpdateUI so the counters and bars show totals, not the last match only.
		/// </summary>
		private int savedBaseType;
		private int savedTargetType1;
		private int savedTargetType2;

		/// <summary>
		/// Set by UpdateUI when a bar's scale changes. Update uses them to re-render the matching
		/// mask texture once and then clears all three.
		/// </summary>
		private bool redrawHealthMask;
		private bool redrawEnemyHealthMask;
		private bool redrawShieldHealthMask;

		/// <summary>
		/// Frames spent idle during a Match step. It is set back to 0 only when a move hint
		/// animation ends.
		/// </summary>
		private int idleTick;

		private MoveTester moveTester;
		private AnimatedDisplayObject autoAttackTimer;

		#endregion

		#region Variables

		private LevelRules levelRules;

		private BossID bossID;

		/// <summary>
		/// Always true in the code shown here. MoveTile and AddTiles still pass it to
		/// UpdateViewToState so tiles are drawn correctly in a lights-off state.
		/// </summary>
		private bool isLightOn = true;
		private bool isBossTutorial;

		/// <summary>
		/// Copied from the current step in ShowNextStep so that Update can tell whether hint timing
		/// applies.
		/// </summary>
		private StepInteractionType interactionType;

		private AnimatedDisplayObject inSceneMessageClip;

		private RenderTextureDisplayObject playerHealthMasked;
		private RenderTextureDisplayObject enemyHealthMasked;
		private RenderTextureDisplayObject shieldHealthMasked;

		/// <summary>
		/// Queue of steps that are still pending. Index 0 is the step being shown, and
		/// OnStepComplete removes it once it is done.
		/// </summary>
		private List<TutorialStep> steps = new List<TutorialStep>();

		#endregion

		#region Properties

		#endregion

		#region Constructors

		///
		/// Handles the instantiation of a new GameWalkthrough.
		///
		public GameWalkthrough(bool bossTutorial)
		{
			// Both branches below fill steps in playing order. Each board's tile count sets its
			// shape (see ShowNextStep): 9 tiles give a 3x3 board and 16 give a 4x4.
			isBossTutorial = bossTutorial;

			// Both tutorials count target tiles only and use a goal of 9. The boss variant limits
			// by health, so UpdateUI draws bars in place of the counters.
			levelRules = new LevelRules()
			{
				ScoringMode = ScoringMode.TargetTiles,
				LimitType = isBossTutorial ? LimitType.Health : LimitType.Tiles,
				LimitValue = 10,
				TileSet = new List<TileType>()
				{
					TileType.Apple,
					TileType.Blueberry,
					TileType.Orange,
					TileType.Pineapple,
					TileType.Strawberry,
					TileType.Watermelon
				},
				EnemyTileSet = new List<TileType>()
				{
					TileType.Skull
				},
				TargetTileTypes = 1,
				TargetValue = 9
			};

			// The step boards below are built from TargetTileType1 and BaseTileSet after this
			// call, so this call must come before them.
			levelRules.SetTargetTiles();

			if (isBossTutorial)
			{
				App.PlayBossBattleMusic();

				// bossID is assigned only here. The round-one tutorial keeps the enum's default
				// value, which Prepare and Begin still use for library and template names.
				bossID = App.StagesData.CurrentStage.BossID;

				steps.Add(new TutorialStep("Boss_Intro", StepInteractionType.Tap));
				// A 3x3 board filled column by column. The target fruit sits in the middle of
				// every edge, so sliding one of them into the centre makes a line of three.
				steps.Add(new TutorialStep("Boss_Objective", StepInteractionType.Match)
				{
					Tiles = new List<Tile>()
					{
						new Tile(TileType.Skull),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[3]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[1]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[2]),
						new Tile(levelRules.TargetTileType1),
						new Tile(TileType.Skull)
					},
					ClearTilesOnComplete = true
				});
				// Tap step whose BossTimedAttackDemo is started and waited for by ShowNextStep
				// before the tap can be accepted.
				steps.Add(new TutorialStep("Boss_AutoAttack", StepInteractionType.Tap, customCoroutine: StepCustomCoroutine.BossAutoAttack));
				// A 4x4 board (16 tiles, 16 % 3 != 0, 16 % 4 == 0) with many skulls, used to show
				// a skull match hurting the player.
				steps.Add(new TutorialStep("Boss_Skulls", StepInteractionType.Match)
				{
					Tiles = new List<Tile>()
					{
						new Tile(TileType.Skull),
						new Tile(TileType.Skull),
						new Tile(levelRules.BaseTileSet[0]),
						new Tile(levelRules.BaseTileSet[1]),
						new Tile(levelRules.BaseTileSet[1]),
						new Tile(TileType.Skull),
						new Tile(TileType.Skull),
						new Tile(levelRules.BaseTileSet[2]),
						new Tile(TileType.Skull),
						new Tile(levelRules.BaseTileSet[2]),
						new Tile(TileType.Skull),
						new Tile(levelRules.BaseTileSet[3]),
						new Tile(TileType.Skull),
						new Tile(levelRules.BaseTileSet[0]),
						new Tile(levelRules.BaseTileSet[1]),
						new Tile(TileType.Skull)
					},
					ClearTilesOnComplete = true
				});
				// The highlight names match the names given to uiClip in ShowBossBattleScene and
				// to the three masks in CreateHealthBarMask. ShowNextStep finds views by these
				// names and raises them above the dim overlay.
				steps.Add(new TutorialStep("Boss_Health", StepInteractionType.Tap, true, new List<string>() { "uiClip", "playerHealthMasked", "enemyHealthMasked", "shieldHealthMasked" }));
				// BonusHealthDemo runs before the tap prompt appears, filling the shield bar from
				// the bonus counter.
				steps.Add(new TutorialStep("Boss_BonusHealth", StepInteractionType.Tap, true, new List<string>() { "uiClip", "playerHealthMasked", "enemyHealthMasked", "shieldHealthMasked" }, customCoroutine: StepCustomCoroutine.BonusHealth));
				steps.Add(new TutorialStep("Boss_Escape", StepInteractionType.Tap));
			}
			else
			{
				// This board has no ClearTilesOnComplete, so it stays up through the Objective,
				// Limit and Match3 steps. Match3 has no tiles of its own and is played on this
				// board.
				steps.Add(new TutorialStep("Round1_Intro", StepInteractionType.Tap)
				{
					Tiles = new List<Tile>()
					{
						new Tile(levelRules.BaseTileSet[0]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[3]),
						new Tile(levelRules.BaseTileSet[1]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[1]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[2]),
						new Tile(levelRules.BaseTileSet[0])
					}
				});
				// counter1, counter_bg and counter are the views that ShowRound1Scene adds to
				// View, so GetByInstanceName can find them to highlight.
				steps.Add(new TutorialStep("Round1_Objective", StepInteractionType.Tap, true, new List<string>() { "counter1" }));
				steps.Add(new TutorialStep("Round1_Limit", StepInteractionType.Tap, true, new List<string>() { "counter_bg", "counter" }));

				steps.Add(new TutorialStep("Round1_Match3", StepInteractionType.Match));
				steps.Add(new TutorialStep("Round1_GreatJob", StepInteractionType.Tap) { ClearTilesOnComplete = true });
				steps.Add(new TutorialStep("Round1_Match4", StepInteractionType.Match)
				{
					Tiles = new List<Tile>()
					{
						new Tile(levelRules.BaseTileSet[0]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[3]),
						new Tile(levelRules.BaseTileSet[0]),
						new Tile(levelRules.BaseTileSet[1]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[1]),
						new Tile(levelRules.BaseTileSet[2]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[2]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[0]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[3]),
						new Tile(levelRules.BaseTileSet[2])
					},
					ClearTilesOnComplete = true
				});
				// One target tile begins as a row power-up, so the match here also sets off that
				// power-up.
				steps.Add(new TutorialStep("Round1_MatchSuper", StepInteractionType.Match)
				{
					Tiles = new List<Tile>()
					{
						new Tile(levelRules.BaseTileSet[0]),
						new Tile(levelRules.BaseTileSet[2]),
						new Tile(levelRules.BaseTileSet[3]),
						new Tile(levelRules.BaseTileSet[0]),
						new Tile(levelRules.TargetTileType1),
						new Tile(levelRules.BaseTileSet[1]),
						new Tile(levelRules.BaseTileSet[1]),
						new Tile(levelRules.BaseTileSet[2]),
						new Tile(levelRules.BaseTileSet[2]),
						new Tile(levelRules.TargetTileType1) { State = TileState.RowPowerUp },
						new Tile(levelRules.BaseTileSet[3]),
						new Tile(levelRules.BaseTileSet[0]),
						new Tile(levelRules.TargetTileType1),
				        new Tile(levelRules.BaseTileSet[2]),
				        new Tile(levelRules.TargetTileType1),
				        new Tile(levelRules.BaseTileSet[1])
					}
				});
				steps.Add(new TutorialStep("Round1_Complete", StepInteractionType.Tap) { ClearTilesOnComplete = true });
			}

			// Both start at 10. healthMax is the divisor for the player health bar in UpdateUI.
			health = healthMax = 10;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Declares the sound groups and graphics libraries that the scene needs. The boss library
		/// is loaded with a prefix made from bossID, so templates in it are named with that prefix.
		/// </summary>
		public override void Prepare()
		{
			base.Prepare();
			RequireSFXPrefix(SFX_PREFIX_GAME, 1);
            RequireSFXPrefix(SFX_PREFIX_BOSS + "Boss", 1);

			RequireLibrary("game", string.Empty, true, true);
			RequireLibrary(bossID.ToString().ToLower(), bossID.ToString() + "_", true, true);
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// Builds the layered background, the scene strip with the characters, the touch area
		/// (turned off at first) and the message panel. It then sets up the scene for one tutorial
		/// variant and starts the first step.
		/// </summary>
		public override void Begin()
		{
		    Analytics.Instance.TrackPage("game_walkthrough");

			//Background Divider
			var bgDivider = graphicsEngine.LoadFromTemplate("BackgroundDivider");
			// The divider is scaled to the screen width plus 5 so no gap shows at the edges. Its Y
			// of 205 marks the boundary between the scene strip and the board area.
			bgDivider.Scale = (graphicsEngine.Screen.Width + 5) / bgDivider.GetBounds(null).Width;
			bgDivider.Y = 205;
			View.AddChild(bgDivider);

			//Background
			var bg = graphicsEngine.LoadFromTemplate("GameBackground");
			RectangleF bgLocalBounds = bg.GetBounds(null);
			// The background is stretched horizontally only, with a small 0.05 overshoot. Its top
			// sits 4 units above the divider's bottom, so the two overlap.
			bg.ScaleX = graphicsEngine.Screen.Width / bgLocalBounds.Width + 0.05f;
			bg.Y = bgDivider.GetBounds(View).Bottom - 4;
			View.InsertBelow(bg, bgDivider);

			var vignette = bg["vignette"];
			// Stretches the vignette to fill the space from the background's top down to the
			// bottom of the screen. Its height is divided by its current ScaleY to get the
			// unscaled height.
			vignette.ScaleY = (graphicsEngine.Screen.Height - bg.Y) / (vignette.GetBounds(null).Height / vignette.ScaleY);

			//Background Fruit Mound
			bgFruitRearMound = bg["mound_rear"];
			RectangleF moundRectLocal = bgFruitRearMound.GetBounds(null);
            // Adds a solid block under each fruit mound, running from near the mound's bottom edge
            // for most of the screen height, so no gap shows below the mound art.
            bgFruitRearMound.InsertChildAt(new Block1138DisplayObject(new Vector2(moundRectLocal.Left, moundRectLocal.Height - 3), new Vector2(moundRectLocal.Width, graphicsEngine.Screen.Height - 200), Colours.GameBGFruitMoundRear), 0);

			bgFruitFrontMound = bg["mound_front"];
            moundRectLocal = bgFruitFrontMound.GetBounds(null);
            bgFruitFrontMound.InsertChildAt(new Block1138DisplayObject(new Vector2(moundRectLocal.Left, moundRectLocal.Height - 3), new Vector2(moundRectLocal.Width, graphicsEngine.Screen.Height - 200), Colours.GameBGFruitMoundFront), 0);
			bgFruitFrontMound.Y = 340;
			bgFruitRearMound.Y = 160;

			//BG Solid color
            var bgColor = new Block1138DisplayObject(new Vector2(), new Vector2(graphicsEngine.Screen.Width, graphicsEngine.Screen.Height - 207), Colours.GameBGSolid);
			// Offsets the colour block by the background's X so the block starts at the screen's
			// left edge in screen space.
			bgColor.X = -bg.X;
			bg.InsertChildAt(bgColor, 0);

			//Snow
			var snow = graphicsEngine.LoadFromTemplate("Snow");
			snow.Scale = (graphicsEngine.Screen.Width) / bgLocalBounds.Width + 0.015f;
			snow.Y = bgDivider.Y - 2;

			// Converts the distance from the snow's top to the screen bottom into the snow clip's
			// own units. For example, a height of 480, a Y of 203 and a scale of 1.2 give 230.8.
			// The bottom pieces are placed there and the middle pieces at half of it.
			float snowLocalBottom = (graphicsEngine.Screen.Height - snow.Y) / snow.Scale;
			snow.GetByInstanceName("snow_bottom_left").Y = snowLocalBottom; 
			snow.GetByInstanceName("snow_bottom_centre").Y = snowLocalBottom; 
			snow.GetByInstanceName("snow_bottom_right").Y = snowLocalBottom; 
			snow.GetByInstanceName("snow_middle_left").Y = snowLocalBottom / 2; 
			snow.GetByInstanceName("snow_middle_right").Y = snowLocalBottom / 2; 
			View.AddChild(snow);

			//Lights out stuff
			lightsOutGameOverlay = new Block1138DisplayObject(new Vector2(), new Vector2(graphicsEngine.Screen.Width, graphicsEngine.Screen.Height), Color.Black);
			lightsOutGameOverlay.Alpha = 0;
			lightsOutGameOverlay.X = -bg.X;
			bg.AddChild(lightsOutGameOverlay);

			//Scene mask
			sceneMask = new Block1138DisplayObject(new RectangleF(0, 0, graphicsEngine.Screen.Width, 205 + bgDivider.GetBounds(null).Height * 0.5f), Color.Red);
			// An invisible block covering the scene strip down to the middle of the divider. Its
			// bounds are reused for the lights-out scene overlay.
			sceneMask.Alpha = 0;
			View.InsertBelow(sceneMask, bgDivider);

			//Lights out scene stuff
			lightsOutSceneOverlay = new Block1138DisplayObject(sceneMask.GetBounds(null), Color.Black);
			lightsOutSceneOverlay.Alpha = 0;
			View.InsertBelow(lightsOutSceneOverlay, bgDivider);

			//Scene background
			sceneLayer = graphicsEngine.LoadFromTemplate(bossID.ToString() + "_SceneBackground");
			RectangleF sceneLayerBounds = sceneLayer.GetBounds(null);

			// Stretches each child of a scene background narrower than the screen across the full
			// width, with a small overshoot.
			if (sceneLayerBounds.Width < Screen.Width)
			{
				foreach (DisplayObject scalingObject in sceneLayer.Children)
				{
					scalingObject.ScaleX = Screen.Width / sceneLayerBounds.Width + 0.04f;
				}
			}

			sceneBoxes = sceneLayer["boxes"];
			sceneBossBG = sceneLayer["boss_bg"];

			AlignToScreen(sceneLayer, Alignment.Centre, Alignment.None, 0);
			sceneLayer.Y = 0;

			View.InsertChildAt(sceneLayer, 0);

			mangoMan = graphicsEngine.LoadFromTemplate("LargeChar") as AnimatedDisplayObject;
			// The character starts at the horizontal centre of the scene strip.
			// ShowBossBattleScene moves it 70 units to the left to make room for the boss.
			mangoMan.Position = new PointF(sceneLayer.GetBounds(null).Width * 0.5f, 200);
			PlayMangoManAnimation("mangoStillIdle");

			boss = graphicsEngine.LoadFromTemplate(bossID.ToString() + "_LargeChar") as AnimatedDisplayObject;

			//Touch
			touchArea = AddTouchArea(View, new RectangleF(0, 0, graphicsEngine.Screen.Width, graphicsEngine.Screen.Height));
			touchArea.OnTouchCancel += onTouchCancel;
			touchArea.OnTouchDown += onTouchDown;
			touchArea.OnTouchMove += onTouchMove;
			touchArea.OnTouchUp += onTouchUp;
			touchArea.Enabled = false;

			tutorialOverlay = new Block1138DisplayObject(new Vector2(), new Vector2(graphicsEngine.Screen.Width, graphicsEngine.Screen.Height), Color.Black);
			tutorialOverlay.Alpha = 0;

			View.AddChild(lightsOutGameOverlay);

			tutorialMessaging = graphicsEngine.LoadFromTemplate("TutorialMessaging") as AnimatedDisplayObject;
			View.AddChild(tutorialMessaging);
			tutorialMessaging.GotoAndStop(2);
			// Measures the panel on frame 2 to centre it, with a floor of X = 0. It then shows the
			// empty frame and parks the panel 140 below the screen, so ShowNextStep slides it in.
			tutorialMessaging.X = Math.Max(0, (graphicsEngine.Screen.Width - (tutorialMessaging.GetBounds(null).Right + 15)) * 0.5f);
			tutorialMessaging.GotoAndStop("Empty");
			tutorialMessaging["nextArrow"].Visible = false;
			tutorialMessaging.Y = graphicsEngine.Screen.Height + 140;

			//Set appropriate tutorial scene UI and tiles
			if (isBossTutorial)
			{
				ShowBossBattleScene();
			}
			else
			{
				ShowRound1Scene();
			}

			// Sets the first values: nothing matched and a limit or health of 10.
			UpdateUI(0, 0, 10);

			AddCoroutine(ShowNextStep());
		}

		/// <summary>
		/// Runs every frame. It counts idle frames for move hints, re-renders any health bar whose
		/// scale changed, and removes tiles flagged for removal.
		/// </summary>
		public override void Update()
		{
			base.Update();

			// The count runs only while the player could move during a Match step. The hint fires
			// on the single frame that reaches the timeout, not on every frame after it.
			if (touchArea.Enabled && interactionType == StepInteractionType.Match)
			{
				idleTick++;

				if (idleTick == HINT_TIMEOUT)
				{
					AddCoroutine(ShowMoveHint());
				}
			}

			// The source layer is hidden and is made visible only for the render into its mask
			// texture. The mask image on screen shows the texture through its shader.
			if (redrawHealthMask && playerHealthMasked != null)
			{
				playerHealthLayer.Visible = true;
				playerHealthMasked.Clear();
				playerHealthMasked.RenderObjectToTexture(playerHealthLayer);
				playerHealthLayer.Visible = false;
			}

			if (redrawEnemyHealthMask && enemyHealthMasked != null)
			{
				enemyHealthLayer.Visible = true;
				enemyHealthMasked.Clear();
				enemyHealthMasked.RenderObjectToTexture(enemyHealthLayer);
				enemyHealthLayer.Visible = false;
			}

            if (redrawShieldHealthMask && shieldHealthMasked != null)
            {
                playerShieldLayer.Visible = true;
                shieldHealthMasked.Clear();
				shieldHealthMasked.RenderObjectToTexture(playerShieldLayer);
                playerShieldLayer.Visible = false;
            }

			// Flagged tiles are gathered first and removed in a second loop, so Children is not
			// changed while it is being iterated.
			var children = new List<AppNode>();

			foreach (AppNode child in Children)
			{
				if (child is Tile && (child as Tile).FlagForRemoval)
				{
					children.Add(child as Tile);
				}
			}

			foreach (Tile child in children)
			{
				Remove(child);
			}

			// The flags are cleared after use, so a change made by UpdateUI is drawn again only
			// once.
			redrawHealthMask = redrawEnemyHealthMask = redrawShieldHealthMask = false;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Loads the round-one UI and places the mango character behind the scene boxes. Each
		/// counter is added straight to View so that step highlights can find it and raise it above
		/// the overlay.
		/// </summary>
		private void ShowRound1Scene()
		{
			uiClip = graphicsEngine.LibraryManager.LoadFromTemplate("GameUIRound1");
			View.AddChild(uiClip);

			if (uiClip["spacer"] != null)
			{
				uiClip["spacer"].RemoveFromParent();
			}

			sceneBossBG.Visible = false;
			sceneLayer.InsertBelow(mangoMan, sceneBoxes);

			//Counters
			DisplayObject counter1 = uiClip["counter1"];
			AnimatedDisplayObject iconClip = counter1["icon"] as AnimatedDisplayObject;
			iconClip.GotoAndStop(levelRules.TargetTileType1.ToString());
			View.AddChild(counter1);
			counter1.X = 14;
			counter1.Y = 14;

			// The digits are laid out inside a box that starts 33 units in and is 45 units wide,
			// to the right of the fruit icon.
			target1Field = new NumberField(counter1["numberFieldView"], "DigitViewRouter", new RectangleF(33, 0, 45, 0)) { Spacing = 1.5f };
			Add(target1Field);

			DisplayObject counter2 = uiClip["counter2"];
			// The second counter is shown and gets a number field only when the rules define a
			// second target type. UpdateUI checks the same condition before it writes to
			// target2Field.
			if (levelRules.TargetTileType2 == TileType.None)
			{
				counter2.Visible = false;
			}
			else
			{
				View.AddChild(counter2);
				counter2.X = 14;
				counter2.Y = 48;

				iconClip = counter2["icon"] as AnimatedDisplayObject;
				iconClip.GotoAndStop(levelRules.TargetTileType2.ToString());

				target2Field = new NumberField(counter2["numberFieldView"], "DigitViewRouter", new RectangleF(33, 0, 45, 0)) { Spacing = 1.5f };
				Add(target2Field);
			}

			DisplayObject counterBG = uiClip["counter_bg"];
			View.AddChild(counterBG);
			counterBG.X = graphicsEngine.Screen.Width * 0.5f;

			DisplayObject counter = uiClip["counter"];
			View.AddChild(counter);
			counter.X = graphicsEngine.Screen.Width * 0.5f;

			RectangleF counterRect = counterBG.GetBounds(View);
			// The limit digits are fitted into the bounds of the counter background, measured in
			// View space.
			limitField = new NumberField(counter, "DigitViewPlump", counterRect) { Spacing = 1 };
			Add(limitField);
		}

		/// <summary>
		/// Removes the boxes, shows the boss backdrop, loads the battle UI and places both
		/// characters. It then builds the three masked bars that UpdateUI drives.
		/// </summary>
		private void ShowBossBattleScene()
		{
			sceneBoxes.RemoveFromParent();
			sceneBossBG.Visible = true;

			uiClip = graphicsEngine.LibraryManager.LoadFromTemplate("GameUIBattle");
			// Gives uiClip the name that the boss step highlight lists look up.
			uiClip.Name = "uiClip";
			(uiClip["enemyLabel"] as AnimatedDisplayObject).GotoAndStop(bossID.ToString());
			(uiClip["enemyIcon"] as AnimatedDisplayObject).GotoAndStop(bossID.ToString());

			autoAttackTimer = uiClip["attackTimer"] as AnimatedDisplayObject;
			// The attack timer starts shrunk, transparent and stopped. BossTimedAttackDemo tweens
			// it in and waits for its countdown.
			autoAttackTimer.Scale = 0;
			autoAttackTimer.Alpha = 0;
			autoAttackTimer.Stop();

			View.AddChild(uiClip);
			AlignToScreen(uiClip, Alignment.Centre, Alignment.None, 0);

			RectangleF counterRect = uiClip["counter_bg"].GetBounds(uiClip);
			limitField = new NumberField(uiClip["counter"], "DigitViewPlump", counterRect) { Spacing = 1 };
			// The bonus counter is filled with 5 but kept hidden until BonusHealthDemo reveals it
			// and counts it down.
			limitField.SetValue(5);
			Add(limitField);

			uiClip["counter_bg"].Visible = false;
			limitField.DisplayObject.Visible = false;

			mangoMan.Position = new PointF(sceneLayer.GetBounds(null).Width * 0.5f - 70, 200);
			sceneLayer.AddChild(mangoMan);
			PlayMangoManAnimation("mangoBattleIdle");

			boss.Position = new PointF(sceneLayer.GetBounds(null).Width * 0.5f + 60, 200);
			sceneLayer.AddChild(boss);
			boss.GotoAndPlay("Idle");

			InitHealthBarMasks();
		}

		/// <summary>
		/// Builds a board from a flat list, filling each column down to the given number of rows
		/// before moving to the next column. With 9 tiles and 3 rows, tile 4 lands at (1,0). The
		/// new layers sit above the lights-out overlay, and the tiles pop in from scale 0.
		/// </summary>
		private IEnumerator<IYield> AddTiles(List<Tile> tilesToAdd, int rows)
		{
			// Replaces any earlier board. ClearTiles will already have set tiles to null and
			// removed the old layers.
			tiles = new List<List<Tile>>();

			tileBackgroundLayer = new DisplayObject();
			tileLayer = new DisplayObject();

			View.InsertAbove(tileBackgroundLayer, lightsOutGameOverlay);
			View.InsertAbove(tileLayer, tileBackgroundLayer);

			int x = 0;
			int y = 0;

			List<Tile> column = new List<Tile>();
			foreach (Tile tile in tilesToAdd)
			{
				// A column is stored only when the next tile overflows it. The last column is
				// added after the loop.
				if (y == rows)
				{
					tiles.Add(column);
					column = new List<Tile>();
					y = 0;
					x++;
				}

				// Each tile records its grid coordinates and is placed at the matching pixel
				// position. Every tile is also added as a child node so it receives updates.
				tile.Coordinates = new Point(x, y);
				tile.View.Position = TileCoordinatesToPosition(x, y);

				tileLayer.AddChild(tile.View);

				column.Add(tile);

				Add(tile);
				tile.UpdateViewToState(isLightOn);

				y++;
			}

			tiles.Add(column);

			AlignToScreen(tileLayer, Alignment.Centre, Alignment.Centre, 0);
			// Centres the board on screen and then moves it 80 units down. The background layer
			// copies its position so that removed tiles keep the same screen coordinates.
			tileLayer.Y += 80;

			tileBackgroundLayer.Position = tileLayer.Position;

			foreach (DisplayObject child in tileLayer.Children)
			{
				child.Scale = 0;
				Tween(child, new { Scale = 1f }, EasingFuncs.BackEaseOut());
			}

			// The move tester receives the board at this point and is what ShowMoveHint asks for a
			// tile to show.
			moveTester = new MoveTester(tiles);

			// The idle animation is started again after the pop-in, since PlayMatchSequence may
			// have left the character on a win animation.
			yield return Coroutine.YieldForFrames(20);

			if (isBossTutorial)
			{
				mangoMan.GotoAndPlay("mangoBattleIdle");
			}
			else
			{
				mangoMan.GotoAndPlay("mangoStillIdle");
			}
		}

		/// <summary>
		/// Shrinks every tile view over 15 frames. After PADDING frames it removes each tile node,
		/// sets tiles to null and drops both layers. OnStepComplete waits 30 frames after calling
		/// this, so the removal is done before the next board is made.
		/// </summary>
		private void ClearTiles()
		{
			foreach (DisplayObject child in tileLayer.Children)
			{
				Tween(child, new { Scale = 0f }, EasingFuncs.BackEaseIn(15));
			}

			Dispatch.InFrames(PADDING, () =>
			{
				Tile tile; 
				for (int x = 0; x < tiles.Count; x++)
				{
					for (int y = 0; y < tiles[x].Count; y++)
					{
						tile = tiles[x][y];
						Remove(tile);
					}
				}

				tiles = null;
				tileBackgroundLayer.RemoveFromParent();
				tileBackgroundLayer = null;
				tileLayer.RemoveFromParent();
				tileLayer = null;
			});
		}

		/// <summary>
		/// Health-limited games resize the three bars. Other limit types write the limit counter
		/// and the target counters. The health parameter is the value the limit counter shows, and
		/// for a Time limit that value is a frame count.
		/// </summary>
		private void UpdateUI(int target1Count, int target2Count, int health, float shieldHealth = 0)
		{
			if (levelRules.LimitType == LimitType.Health)
			{
				// With one target type and a goal of 9, the enemy has 9 health points.
				// target1Count is taken away and target2Count is added.
				int targetEnemyHealth = levelRules.TargetValue * levelRules.TargetTileTypes;

				// Example: with 4 target tiles matched, the bar becomes (9 - 4 + 0) / 9 ≈ 0.56 of
				// its width. The result is clamped to the range 0 to 1.
				float targetEnemyPercent = Math.Max(0, Math.Min(1, ((targetEnemyHealth - target1Count + target2Count) / (float)targetEnemyHealth)));
				// Player and shield bars use a negative scale, because their blocks sit at X = bar
				// width and so grow to the left. Health 8 of 10 gives -0.8.
				float healthPercent = -Math.Max(0, Math.Min(1, ((float)health / healthMax)));
				float shieldPercent = -Math.Max(0, Math.Min(1, (shieldHealth / shieldHealthMax)));

				// A bar is marked for redraw only when its scale really changes. Because the enemy
				// bar starts at 1.05, the first call with a full bar still sets the flag.
				if (targetEnemyPercent != enemyHealthBar.ScaleX)
				{
					enemyHealthBar.ScaleX = targetEnemyPercent;
					redrawEnemyHealthMask = true;
				}

				if (healthPercent != healthBar.ScaleX)
				{
					healthBar.ScaleX = healthPercent;
					redrawHealthMask = true;
				}

				if (shieldPercent != shieldBar.ScaleX)
				{
					shieldBar.ScaleX = shieldPercent;
					redrawShieldHealthMask = true;
				}
			}
			else
			{
				int limitTypeCount = health;

				if (levelRules.LimitType == LimitType.Time)
				{
					// A time limit is turned from frames into whole seconds. The beep plays once
					// for each new second shown while under 11.
					limitTypeCount /= 60;

					if (limitTypeCount < 11 && limitTypeCount != limitField.GetIntegerValue())
					{
						PlaySFX(SFX_PREFIX_GAME + "MM_10secCount_opt8_singlebeep");
					}
				}

				limitField.SetValue(limitTypeCount);

				// Targets are shown as a count against the goal, for example "3/9".
				target1Field.SetValue(target1Count + "/" + levelRules.TargetValue);

				if (levelRules.TargetTileType2 != TileType.None)
				{
					target2Field.SetValue(target2Count + "/" + levelRules.TargetValue);
				}
			}
		}

		/// <summary>
		/// Loads a new message clip on the given frame, fades it in and moves it 10 units up.
		/// HideInSceneMessaging depends on inSceneMessageClip staying set until then.
		/// </summary>
		private IEnumerator<IYield> ShowInSceneMessaging(string messageFrameLabel)
		{
			inSceneMessageClip = graphicsEngine.LoadFromTemplate("InSceneMessaging") as AnimatedDisplayObject;
			inSceneMessageClip.GotoAndStop(messageFrameLabel);
			View.AddChild(inSceneMessageClip);

			inSceneMessageClip.X = graphicsEngine.Screen.Width * 0.5f;
			inSceneMessageClip.Y = 180;
			inSceneMessageClip.Alpha = 0;

			yield return Coroutine.YieldTween(Tween(inSceneMessageClip, new { Y = 170f, Alpha = 1f }, EasingFuncs.BackEaseOut()));
		}

		private IEnumerator<IYield> HideInSceneMessaging()
		{
			yield return Coroutine.YieldTween(Tween(inSceneMessageClip, new { Y = 180f, Alpha = 0f }, EasingFuncs.SinEaseIn(15)));
			View.RemoveChild(inSceneMessageClip);
			inSceneMessageClip = null;
		}

		#endregion

		#region Event Handlers

		#endregion

		#region Touch Handlers

		/// <summary>
		/// During a Tap step any touch finishes the step and the touch is cancelled at once. During
		/// other steps it finds the tile under the finger, with each tile's bounds grown by 4 on
		/// every side.
		/// </summary>
		private void onTouchDown(TouchArea touchArea)
		{
			TutorialStep step = steps[0];

			if (step.InteractionType == StepInteractionType.Tap)
			{
				AddCoroutine(OnStepComplete());
				onTouchCancel(touchArea);
				return;
			}

			if (touchArea.TouchPosition.HasValue)
			{
				PointF value = touchArea.TouchPosition.Value;

				RectangleF bounds;
				Tile tile;

				// The break only stops the row loop, so other columns are still tested. A later
				// hit in another column would replace draggedTile.
				for (int x = 0; x < tiles.Count; x++)
				{
					for (int y = 0; y < tiles[0].Count; y++)
					{
						tile = tiles[x][y];
						bounds = tile.View.GetBounds(View);
						bounds.Inflate(4, 4);

						if (bounds.Contains(value))
						{
							draggedTile = tile;
							// Adding the view again moves it to the top of tileLayer, so the
							// dragged tile is drawn above its neighbours.
							tileLayer.AddChild(tile.View);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Turns a drag longer than TILE_SIZE into a one-cell swap along the main axis. A drag of
		/// (50, -20) has a length of about 53.9 and |50| &gt; |20|, so the direction is (1, 0).
		/// Cancelling the touch means one drag makes at most one move.
		/// </summary>
		private void onTouchMove(TouchArea touchArea)
		{
			if (draggedTile == null)
			{
				return;
			}

			PointF p = touchArea.DragDistance.GetValueOrDefault();

			if (p.Length() > TILE_SIZE)
			{
				Point direction;

				if (Math.Abs(p.X) > Math.Abs(p.Y))
				{
					direction = new Point(Math.Sign(p.X), 0);
				}
				else
				{
					direction = new Point(0, Math.Sign(p.Y));
				}

				MoveTile(draggedTile, direction);

				touchArea.CancelTouch();
			}
		}

		/// <summary>
		/// Releasing the finger forgets the picked tile, so later move events are ignored until
		/// another touch down.
		/// </summary>
		private void onTouchUp(TouchArea touchArea)
		{
			draggedTile = null;
		}

		/// <summary>
		/// A cancel resets in the same way as a release. onTouchDown calls this straight away for
		/// Tap steps.
		/// </summary>
		private void onTouchCancel(TouchArea touchArea)
		{
			onTouchUp(touchArea);
		}

		#endregion

		#region Coroutines

		#endregion

		#region Utility

		private static string SFX_PREFIX_GAME = "BOOST_FTF_SFX_Game_";
        private static string SFX_PREFIX_BOSS = "BOOST_FTF_SFX_";

		/// <summary>
		/// Returns null for coordinates outside the board. MoveTile uses this to ignore swaps past
		/// an edge.
		/// </summary>
		private Tile GetTileAtCoordinates(Point coordinates)
		{
			if (coordinates.X < 0 || coordinates.X >= tiles.Count)
			{
				return null;
			}

			// Rows are checked against the first column's length, which relies on all columns
			// being the same length.
			if (coordinates.Y < 0 || coordinates.Y >= tiles[0].Count)
			{
				return null;
			}

			return tiles[coordinates.X][coordinates.Y];
		}

		private PointF TileCoordinatesToPosition(Point coordinates)
		{
			return TileCoordinatesToPosition(coordinates.X, coordinates.Y);
		}

		/// <summary>
		/// Cells are 54 units apart on both axes, so (2, 1) maps to (108, 54) inside tileLayer.
		/// </summary>
		private PointF TileCoordinatesToPosition(int x, int y)
		{
			return new PointF(x * 54, y * 54);
		}

		#endregion

		#region Move Methods

		/// <summary>
		/// Shows a tile that the move tester reports as movable by growing it to 1.3x and tilting
		/// it 15 degrees (0.2618 rad). It rocks for 45 frames and then returns to normal, after
		/// which the idle count starts again.
		/// </summary>
		private IEnumerator<IYield> ShowMoveHint()
		{
			Tile hintTile = moveTester.GetAMoveableTile();

			yield return Coroutine.YieldTween(Tween(hintTile.View, new { Scale = 1.3f, Rotation = -0.2617993877991494 }, EasingFuncs.SinEaseOut()));

			// The ping-pong tween rocks the tile from -15 to +15 degrees with no end of its own,
			// so it is cancelled after the wait.
			var hintRockingTween = Tween(hintTile.View, new { Rotation = 0.2617993877991494 }, EasingFuncs.SinEaseInOut(15), RepeatMode.PingPong);

			yield return Coroutine.YieldForFrames(45);

			TweenManager.CancelTween(hintRockingTween);

			yield return Coroutine.YieldTween(Tween(hintTile.View, new { Scale = 1f, Rotation = 0f }, EasingFuncs.SinEaseIn()));

			idleTick = 0;
		}

		/// <summary>
		/// Swaps a tile with its neighbour in the given direction, first in the grid and then on
		/// screen over 10 frames. The finished swap is checked for matches. Without a match the
		/// tiles are swapped back, unless revertNonMatches is false. Touch stays off until the
		/// result is known, and it is turned back on only when no match was made.
		/// </summary>
		private void MoveTile(Tile tile, Point direction, bool isUserMove = true, bool findMatchesAfterMove = true, bool revertNonMatches = true)
		{
			Point origin = tile.Coordinates;
			Point destination = new Point(origin.X + direction.X, origin.Y + direction.Y);

			Tile neighbour = GetTileAtCoordinates(destination);

			// A swap off the edge does nothing. Touch is left on, so the player can try again.
			if (neighbour != null)
			{
				touchArea.Enabled = false;

				if (!isLightOn)
				{
					tile.UpdateViewToState(true);
					neighbour.UpdateViewToState(true);
				}

				// The grid is changed before the tweens start, so the match test in the callback
				// sees the new layout. neighbourPosition is the origin cell and tilePosition is
				// the destination cell.
				neighbour.Coordinates = origin;
				PointF neighbourPosition = TileCoordinatesToPosition(origin);
				tiles[origin.X][origin.Y] = neighbour;

				tile.Coordinates = destination;
				PointF tilePosition = TileCoordinatesToPosition(destination);
				tiles[destination.X][destination.Y] = tile;

				//tween to destination
				Tween(neighbour.View, new { X = neighbourPosition.X, Y = neighbourPosition.Y }, EasingFuncs.SinEaseInOut(10));
				Tween(tile.View, new { X = tilePosition.X, Y = tilePosition.Y }, EasingFuncs.SinEaseInOut(10), onComplete: delegate
				{
					if (findMatchesAfterMove)
					{
						MatchTester matchTester = new MatchTester(tiles, true, isUserMove, tile);

						if (matchTester.MatchesFound)
						{
							if (!isLightOn)
							{
								neighbour.UpdateViewToState(false);
							}

							// Touch is not turned back on here. The match sequence ends the step
							// through DropTiles and OnStepComplete, and the next step decides
							// whether touch is needed.
							AddCoroutine(PlayMatchSequence(matchTester.HasTriggeredPowerUps));
						}
						else
						{
							tile.UpdateViewToState(isLightOn);
							neighbour.UpdateViewToState(isLightOn);

							// Swapping back restores both grid entries and both coordinates, then
							// tweens each view to its old cell. Touch comes back only when that
							// tween ends.
							if (revertNonMatches)
							{
								//return to origin
								neighbour.Coordinates = destination;
								tiles[destination.X][destination.Y] = neighbour;

								tile.Coordinates = origin;
								tiles[origin.X][origin.Y] = tile;

								PlaySFX(SFX_PREFIX_GAME + "SwipeError");

								//Tween
								Tween(neighbour.View, new { X = tilePosition.X, Y = tilePosition.Y }, EasingFuncs.SinEaseInOut(10));
								Tween(tile.View, new { X = neighbourPosition.X, Y = neighbourPosition.Y }, EasingFuncs.SinEaseInOut(10), onComplete: delegate
								{
									if (!isLightOn)
									{
										tile.UpdateViewToState(false);
										neighbour.UpdateViewToState(false);
									}

									touchArea.Enabled = true;
								});
							}
							else
							{
								touchArea.Enabled = true;
							}
						}
					}
				});
			}
		}

		/// <summary>
		/// The shield soaks up damage first and only the overflow reaches health. With shield 3 and
		/// 5 damage, the shield drops to -2 and health loses 2. With shield 5 and 2 damage, the
		/// shield drops to 3 and health is untouched.
		/// </summary>
		private void DamageMangoMan(int enemyPoints)
		{
			if (shieldHealth > 0)
			{
				shieldHealth -= enemyPoints;
				enemyPoints = shieldHealth < 0 ? -(int)shieldHealth : 0;
			}

			health -= enemyPoints;
		}

		/// <summary>
		/// Works through the tiles that MatchTester marked. It counts matched tiles by kind, plays
		/// the boss or player reaction, and replaces each matched tile with an empty placeholder at
		/// the top of its column. It then updates the totals and the UI and hands over to
		/// DropTiles.
		/// </summary>
		private IEnumerator<IYield> PlayMatchSequence(bool wasPowerUpTriggered)
		{
			var toSquish = new List<Tile>();
			var toRemove = new List<Tile>();
			var newPowerUps = new List<Tile>();

			int baseTilePoints = 0;
			int targetTile1Points = 0;
			int targetTile2Points = 0;
			int enemyTilesPoints = 0;

			for (int i = 0; i < tiles.Count; i++)
			{
				for (int j = 0; j < tiles[i].Count; j++)
				{
					string transformToTypeState = string.Empty;

					Tile tile = tiles[i][j];

					// Empty placeholders count as matches, so they are cleared along with the
					// matched tiles.
					if (tile.Type == TileType.None)
					{
						transformToTypeState = "match";
					}
					else
					{
						switch (tile.State)
						{
							case TileState.Matched: transformToTypeState = "match"; break;
							case TileState.SquishedByAnvil: transformToTypeState = "squash"; break;
							case TileState.NewColumnPowerUp: transformToTypeState = "powerup"; break;
							case TileState.NewRowPowerUp: transformToTypeState = "powerup"; break;
							case TileState.NewCrossPowerUp: transformToTypeState = "powerup"; break;
							case TileState.NewXCrossPowerUp: transformToTypeState = "powerup"; break;
							case TileState.NewBombPowerUp: transformToTypeState = "powerup"; break;
							case TileState.NewMagnetPowerUp: transformToTypeState = "powerup"; break;
							// A moving rogue power-up is only returned to its resting state. It is
							// not removed.
							case TileState.RoguePowerUpMoving:
								tile.State = TileState.RoguePowerUp;
								break;
						}
					}
					

					switch(transformToTypeState)
					{
						case "match":
							tile.UpdateViewToState(true);
							toRemove.Add(tile);

							if (levelRules.IsTileTargetType1(tile.Type))
							{
								targetTile1Points += 1;
							}
							else if (levelRules.IsTileTargetType2(tile.Type))
							{
								targetTile2Points += 1;
							}
							else if (levelRules.IsTileFromEnemySet(tile.Type))
							{
								enemyTilesPoints += 1;
							}
							else
							{
								baseTilePoints += 1;
							}
							break;
						case "powerup":
							newPowerUps.Add(tile);
							tile.UpdateViewToState(true);
							break;
						case "squash":
							toSquish.Add(tile);
							tileLayer.AddChild(tile.View);
							break;
					}
				}
			}

			// In TargetTiles mode, which both tutorials use, base fruit does not add to the
			// player's points.
			int playerTurnPoints = targetTile1Points + targetTile2Points;

			if (levelRules.ScoringMode == ScoringMode.AnyTiles)
			{
				playerTurnPoints += baseTilePoints;
			}

			// In a boss game, skulls in the match make the boss attack even when fruit was matched
			// too. Without skulls, any target fruit makes the player attack.
			if (isBossTutorial)
			{
				if (enemyTilesPoints > 0)
				{
					PlayBossAnimation("Attack");
					PlaySFX(SFX_PREFIX_BOSS + bossID.ToString() + "_Hit");
				}
				else if (playerTurnPoints > 0)
				{
					PlayMangoManAnimation("mangoBattleAttack", "mangoBattleIdle");
					PlaySFX(SFX_PREFIX_GAME + "Punching_opt1");
				}
			}
			else
			{
				mangoMan.GotoAndPlay("mangoPartOneWin");
			}

			// The 34-frame wait lets the attack animations build up before the sounds play and the
			// tiles go. It is skipped when nothing is removed.
			if (toRemove.Count > 0)
			{
				yield return Coroutine.YieldForFrames(34);

				if (enemyTilesPoints > 0)
				{
					PlaySFX(SFX_PREFIX_GAME + "3SkullTiles_2");
				}

				if (newPowerUps.Count > 0)
				{
					PlaySFX(SFX_PREFIX_GAME + "4Combo_opt1");
				}

				if (wasPowerUpTriggered)
				{
					PlaySFX(SFX_PREFIX_GAME + "SpecialFruits_opt6");
				}

				if (playerTurnPoints > 0)
				{
					PlaySFX(SFX_PREFIX_GAME + "3Combo_3A");
				}
			}

			//rid board of tiles
			for (int i = 0; i < toRemove.Count; i++)
			{
				// The removed view moves to the background layer, so it plays its dispose
				// animation behind the tiles that fall.
				var tileToRemove = toRemove[i];
				tileBackgroundLayer.AddChild(tileToRemove.View);
				tileToRemove.State = TileState.MatchedDispose;
				tileToRemove.UpdateViewToState(true);
				// Taking a tile out and putting an empty tile at index 0 keeps the column length.
				// Tiles above the removed one move down one index. Because toRemove was filled
				// top-down within each column, the indexes of later removals lower in the same
				// column are still correct.
				tiles[tileToRemove.Coordinates.X].RemoveAt(tileToRemove.Coordinates.Y);
				tiles[tileToRemove.Coordinates.X].Insert(0, new Tile(TileType.None) { Coordinates = new Point(tileToRemove.Coordinates.X, 0) });
			}

			if (isBossTutorial)
			{
				if (enemyTilesPoints > 0)
				{
					PlayMangoManAnimation("mangoBattleHurt", "mangoBattleIdle");
				}
				else if (playerTurnPoints > 0)
				{
					PlayBossAnimation("Hurt");
				}
			}

			// Only health-limited games apply skull damage. The next line keeps health at 0 or
			// above for the bars.
			if (levelRules.LimitType == LimitType.Health)
			{
				DamageMangoMan(enemyTilesPoints);
			}

			health = Math.Max(health, 0);

			// Adds this match to the running totals. UpdateUI then receives totals that suit the
			// scoring mode.
			savedBaseType += baseTilePoints;
			savedTargetType1 += targetTile1Points;
			savedTargetType2 += targetTile2Points;

			//update UI
			switch (levelRules.ScoringMode)
			{
				case ScoringMode.AnyTiles:
					UpdateUI(savedBaseType + savedTargetType1 + savedTargetType2, 0, health, shieldHealth);
					break;
				case ScoringMode.TargetTiles:
					UpdateUI(savedTargetType1, savedTargetType2, health, shieldHealth);
					break;
			}

			DropTiles();
		}

		/// <summary>
		/// Sends every tile whose view is not yet on its cell falling to it, playing one random
		/// drop sound. It then schedules OnStepComplete, so each Match step ends after the first
		/// match.
		/// </summary>
		private void DropTiles()
		{
			// Get delay and duration durations in frames
			int baseDropDuration = SecondsToFrames(TILE_TWEEN_OUT_DURATION);
			int baseDropDelay = SecondsToFrames(TILE_DROP_DELAY);
			int newDropDuration = SecondsToFrames(NEW_TILE_DROP_DURATION);
			int newDropDelay = SecondsToFrames(NEW_TILE_DROP_DELAY);

			var sfxs = new List<string>()
			{
				"BOOST_FTF_SFX_Game_TileDrop_opt2A_JuiceyFruit",
				"BOOST_FTF_SFX_Game_TileDrop_opt2B_JuiceyFruit",
				"BOOST_FTF_SFX_Game_TileDrop_opt2C_JuiceyFruit",
				"BOOST_FTF_SFX_Game_TileDrop_opt2D_JuiceyFruit",
				"BOOST_FTF_SFX_Game_TileDrop_opt2E_JuiceyFruit",
				"BOOST_FTF_SFX_Game_TileDrop_opt2F_JuiceyFruit"
			};

			PlaySFX(sfxs[MilliMath.RandomInt(sfxs.Count)]);
			
			// Update bitmap coordinates and move tiles that need falling
			for (int x = 0; x < tiles.Count; x++)
			{
				for (int y = 0; y < tiles[0].Count; y++)
				{
					if (tiles[x][y] != null)
					{
						Tile tile = tiles[x][y];
						// Coordinates are reset from each tile's current index, which changed when
						// PlayMatchSequence removed and inserted tiles.
						tile.Coordinates = new Point(x, y);
						PointF newPosition = TileCoordinatesToPosition(tile.Coordinates);

						// Delay and duration come from the frame counts worked out above. Tiles
						// already at the right height are skipped.
						int delay = baseDropDelay;
						int duration = baseDropDuration;

						// Already in correct position
						if (tile.View.Y == newPosition.Y)
						{
							continue;
						}
						// Tile needs to complete drop tween before anims start
						else
						{
							Tween(tile.View, new { Y = newPosition.Y }, EasingFuncs.SinEaseIn(duration), delay: delay);
						}
					}
				}
			}

			// Add tiles + next coroutine
			Dispatch.InFrames(newDropDuration + newDropDelay + 1, delegate
			{
				// The wait is the new-tile drop duration plus its delay plus one frame, so the
				// falling tweens finish before the step moves on.
				AddCoroutine(OnStepComplete());
			});
		}

		/// <summary>
		/// With no return label the animation is started with a repeat count of -1. With a return
		/// label it plays with a count of 0, and its completion callback switches to the return
		/// label.
		/// </summary>
		private void PlayMangoManAnimation(string label, string returnToLabel = null)
		{
			int repeatCount = -1;
			Action<AnimatedDisplayObject> onComplete = null;
			// The old completion callback is cleared first, so a return label from an earlier call
			// cannot take over this animation.
			mangoMan.OnComplete = null;

			if (returnToLabel != null)
			{
				repeatCount = 0;

				onComplete = delegate(AnimatedDisplayObject obj)
				{
					mangoMan.GotoAndPlay(returnToLabel);
				};
			}

			mangoMan.GotoAndPlay(label, repeatCount, onComplete);
		}

		/// <summary>
		/// Plays a boss animation with a repeat count of 0 and switches back to Idle when it
		/// completes.
		/// </summary>
		private void PlayBossAnimation(string label)
		{
			Action<AnimatedDisplayObject> onComplete = delegate(AnimatedDisplayObject obj)
			{
				boss.GotoAndPlay("Idle");
			};

			boss.GotoAndPlay(label, 0, onComplete);
		}

		#endregion

		#region TutorialStep

		/// <summary>
		/// Builds the player health, enemy health and shield bars. Each one is a layer holding a
		/// translucent black background and a coloured bar. It is rendered into a texture that is
		/// shown through a mask image, and the original background from uiClip is removed. The
		/// layers are then hidden and are drawn again only when Update re-renders them.
		/// </summary>
		private void InitHealthBarMasks()
		{
			Color healthColour = Color.FromArgb(255, 254, 205, 72);
			Color shieldColour = Color.FromArgb(255, 114, 197, 252);

			DisplayObject barBGPlayer = uiClip["health_bg_player"];
			RectangleF barBounds = barBGPlayer.GetBounds(View);

			playerHealthLayer = new DisplayObject();
			playerHealthLayer.AddChild(new Block1138DisplayObject(new Vector2(), new Vector2(barBounds.Width, barBounds.Height), Color.FromArgb(102, 0, 0, 0)));
			View.AddChild(playerHealthLayer);

			healthBar = new Block1138DisplayObject(new Vector2(), new Vector2(barBounds.Width, barBounds.Height), healthColour);
			// The player bar is placed at its full width, so the negative scale from UpdateUI
			// makes it shrink towards the right edge.
			healthBar.X = barBounds.Width;
			playerHealthLayer.AddChild(healthBar);

			playerHealthMasked = CreateHealthBarMask(playerHealthLayer, "HealthBarBGPlayer", barBounds.Location, "playerHealthMasked");
			
			barBGPlayer.RemoveFromParent();

			DisplayObject barBGEnemy = uiClip["health_bg_enemy"];
			barBounds = barBGEnemy.GetBounds(View);

			enemyHealthLayer = new DisplayObject();
			enemyHealthLayer.AddChild(new Block1138DisplayObject(new Vector2(), new Vector2(barBounds.Width, barBounds.Height), Color.FromArgb(102, 0, 0, 0)));
			View.AddChild(enemyHealthLayer);

			enemyHealthBar = new Block1138DisplayObject(new Vector2(), new Vector2(barBounds.Width, barBounds.Height), healthColour);
			// The enemy bar starts a little above full, so the first UpdateUI always sees a change
			// and re-renders it.
			enemyHealthBar.ScaleX = 1.05f;
			enemyHealthLayer.AddChild(enemyHealthBar);

			enemyHealthMasked = CreateHealthBarMask(enemyHealthLayer, "HealthBarBGEnemy", barBounds.Location, "enemyHealthMasked");
			
			barBGEnemy.RemoveFromParent();

			DisplayObject shieldBarBGPlayer = uiClip["shieldBarPlayerBG"];
			barBounds = shieldBarBGPlayer.GetBounds(View);

			playerShieldLayer = new DisplayObject();
			playerShieldLayer.AddChild(new Block1138DisplayObject(new Vector2(), new Vector2(barBounds.Width, barBounds.Height), Color.FromArgb(102, 0, 0, 0)));
			View.AddChild(playerShieldLayer);

			shieldBar = new Block1138DisplayObject(new Vector2(), new Vector2(barBounds.Width, barBounds.Height), shieldColour);
			shieldBar.X = barBounds.Width;
			playerShieldLayer.AddChild(shieldBar);

			shieldHealthMasked = CreateHealthBarMask(playerShieldLayer, "ShieldBarPlayerBG", barBounds.Location, "shieldHealthMasked");
			
			shieldBarBGPlayer.RemoveFromParent();

			playerHealthLayer.Visible = false;
			enemyHealthLayer.Visible = false;
			playerShieldLayer.Visible = false;
		}

		/// <summary>
		/// Loads a mask image and a render texture the size of the screen width in both directions.
		/// It first renders objectToMask into the texture, and gives the mask a shader that maps
		/// the mask's own UVs onto the matching area of that texture. The texture is hidden and is
		/// returned so that Update can render to it again.
		/// </summary>
		private RenderTextureDisplayObject CreateHealthBarMask(DisplayObject objectToMask, string maskTemplate, PointF position, string maskName)
		{
			ImageDisplayObject mask = graphicsEngine.LoadFromTemplate(maskTemplate) as ImageDisplayObject;
			mask.Name = maskName;

			RenderTextureDisplayObject renderTextureMask = new RenderTextureDisplayObject(new Rectangle(0, 0, graphicsEngine.Screen.Width, graphicsEngine.Screen.Width), graphicsEngine.Screen.ContentScale);
			renderTextureMask.RenderObjectToTexture(objectToMask);
			// The render texture is registered with the node as something to dispose, so it is
			// released together with the scene.
			AddDisposable(renderTextureMask);

			// Get mask transformation matrix in its texture's space
			Matrix4 textureTransform = Matrix4.CreateTranslation(-mask.UVs[0].X, -mask.UVs[0].Y, 0) * Matrix4.Scale(1.0f / (mask.UVs[3].X - mask.UVs[0].X), 1.0f / (mask.UVs[0].Y - mask.UVs[3].Y), 1);

			// Get render texture transformation matrix in its own space
			RectangleF maskLocalBounds = mask.GetBounds(mask.Parent);
			// The first matrix turns the mask's area in its texture into 0 to 1, with Y flipped
			// because UV0 is above UV3. The second matrix scales and offsets that range to where
			// the mask sits inside the render texture, again with Y flipped.
			RectangleF textureLocalBounds = renderTextureMask.GetBounds(null);
			Matrix4 objectTransform =
				Matrix4.Scale(maskLocalBounds.Width / textureLocalBounds.Width, maskLocalBounds.Height / textureLocalBounds.Height, 1)
				* Matrix4.CreateTranslation(maskLocalBounds.Left / textureLocalBounds.Width, 1 - maskLocalBounds.Top / textureLocalBounds.Height, 0);

			Shader shader = graphicsEngine.EffectManager.LoadEffect("Shader.vsh", "ShaderUVTransform.fsh");
			shader.SetUniform("tex1", renderTextureMask.Texture);
			// The product of the two matrices lets the fragment shader read the bar texture at the
			// point under each mask pixel.
			shader.SetUniform("uvTransform", textureTransform * objectTransform);

			mask.CustomShader = shader;

			// The texture is in View but hidden, so the bars are seen only through the mask
			// images.
			renderTextureMask.Visible = false;
			View.AddChild(renderTextureMask);
			// Each mask is placed where its bar's background was in View, and carries the name
			// that the step highlight lists use.
			mask.Position = position;
			View.AddChild(mask);

			return renderTextureMask;
		}

		/// <summary>
		/// Shows steps[0]. It slides the panel in if it is off screen, raises the overlay and any
		/// highlighted views, builds the step's board and waits for the step's demo. It then
		/// prepares the input the step expects.
		/// </summary>
		private IEnumerator<IYield> ShowNextStep()
		{
			if (tutorialMessaging.Y > graphicsEngine.Screen.Height)
			{
				yield return Coroutine.YieldTween(Tween(tutorialMessaging, new { Y = graphicsEngine.Screen.Height }, EasingFuncs.SinEaseOut()));
			}

			TutorialStep step = steps[0];
			tutorialMessaging.GotoAndStop(step.MessagingLabel);
			tutorialMessaging["nextArrow"].Visible = false;

			if (step.ShowOverlay)
			{
				// Adding the overlay and then the panel and highlights again puts them in that
				// order at the top of View, so only the highlighted views show above the dimming.
				View.AddChild(tutorialOverlay);
				View.AddChild(tutorialMessaging);
				
				if (step.HighlightedViewNames != null)
				{
					for (int i = 0; i < step.HighlightedViewNames.Count; i++)
					{
						DisplayObject highlightView = View.GetByInstanceName(step.HighlightedViewNames[i]);

						if (highlightView != null)
						{
							View.AddChild(highlightView);
						}
					}
				}

				yield return Coroutine.YieldTween(Tween(tutorialOverlay, new { Alpha = 0.5f }, EasingFuncs.Linear()));
			}

			if (step.Tiles != null)
			{
				// The row count comes from the tile count. A multiple of 3 gives 3 rows, otherwise
				// a multiple of 4 gives 4, otherwise 2: 9 gives 3x3 and 16 gives 4x4. AddTiles
				// runs as its own coroutine and this step does not wait for it.
				AddCoroutine(AddTiles(step.Tiles, step.Tiles.Count % 3 == 0 ? 3 : (step.Tiles.Count % 4 == 0 ? 4 : 2)));
			}

			Coroutine customCoroutine = null;
			switch (step.CustomCoroutine)
			{
				case StepCustomCoroutine.BonusHealth:
					customCoroutine =  AddCoroutine(BonusHealthDemo());
					break;
				case StepCustomCoroutine.BossAutoAttack:
					customCoroutine = AddCoroutine(BossTimedAttackDemo());
					break;
			}

			// Input is not turned on until the demo has finished, so a tap cannot skip it.
			if (customCoroutine != null)
			{
				yield return Coroutine.YieldCondition(delegate { return customCoroutine.completed; });
			}

			interactionType = step.InteractionType;

			switch (step.InteractionType)
			{
				case StepInteractionType.Timer:
					yield return Coroutine.YieldForSeconds(5, 60);
					AddCoroutine(OnStepComplete());
					break;
				case StepInteractionType.AutoPlay:
					AddCoroutine(OnStepComplete());
					break;
				case StepInteractionType.Match:
					touchArea.Enabled = true;
					break;
				// A short delay before tap input is turned on stops a touch still on the screen
				// from the last step from ending this one. The arrow is shown when tapping becomes
				// possible.
				case StepInteractionType.Tap:
					yield return Coroutine.YieldForSeconds(0.25f, 60);
					touchArea.Enabled = true;
					tutorialMessaging["nextArrow"].Visible = true;
					break;
			}
		}

		/// <summary>
		/// Turns off input, clears the panel and, if the step asks, removes its board. It hides the
		/// overlay unless the next step uses it too, which avoids a fade out and back in. It then
		/// removes the finished step and goes on or ends.
		/// </summary>
		private IEnumerator<IYield> OnStepComplete()
		{
			touchArea.Enabled = false;
			tutorialMessaging.GotoAndStop("Empty");
			tutorialMessaging["nextArrow"].Visible = false;

			TutorialStep step = steps[0];

			// The 30-frame wait is longer than the 16-frame removal delay in ClearTiles, so the
			// old board is gone before the next step can build one.
			if (step.ClearTilesOnComplete)
			{
				ClearTiles();
				yield return Coroutine.YieldForFrames(30);
			}

			bool nextStepUsesOverlay = false;

			if (steps.Count > 1 && steps[1].ShowOverlay)
			{
				nextStepUsesOverlay = true;
			}

			if (step.ShowOverlay && !nextStepUsesOverlay)
			{
				yield return Coroutine.YieldTween(Tween(tutorialOverlay, new { Alpha = 0f }, EasingFuncs.Linear()));
			}

			// The step is removed only after the checks above, because they read steps[0] and
			// steps[1].
			steps.RemoveAt(0);

			if (steps.Count > 0)
			{
				AddCoroutine(ShowNextStep());
			}
			else
			{
				StartOutro();
			}
		}

		/// <summary>
		/// Marks the tutorial variant as completed in the settings, slides the panel off screen
		/// and, when that ends, replaces this scene with the game for the current stage.
		/// </summary>
		private void StartOutro()
		{
			//set the tutorial as completed
			if (isBossTutorial)
			{
				AppSettings.CompletedBossTutorial = true;
			}
			else
			{
				AppSettings.CompletedRound1Tutorial = true;
			}

			Tween(tutorialMessaging, new { Y = graphicsEngine.Screen.Height + 125f }, EasingFuncs.SinEaseIn(), onComplete: delegate
			{
				App.SetScene(new GameScene(App.StagesData.CurrentStage, isBossTutorial));
			});
		}

		/// <summary>
		/// Shows the bonus counter turning into shield. The counter shows 5 and then runs down to 0
		/// over 70 frames while the shield fills to min(10, 5) = 5. Halfway through, the counter
		/// shows 2 because the value is cut to an int, and the shield bar is at -0.25. The labels
		/// and the vs badge are then restored and the counter is removed.
		/// </summary>
		private IEnumerator<IYield> BonusHealthDemo()
		{
			AnimatedDisplayObject fight = uiClip["fight"] as AnimatedDisplayObject;
			// The "fight" clip is taken out of the battle UI first, so it does not show during
			// this demo.
			uiClip.RemoveChild(fight);

			uiClip["counter_bg"].Visible = true;
			limitField.DisplayObject.Visible = true;
			limitField.SetValue(5);

			uiClip["mangoManLabel"].Alpha = 0;
			uiClip["enemyLabel"].Alpha = 0;

			// Both characters are paused while the bonus runs and resume when the vs badge has
			// popped back.
			mangoMan.Playing = false;
			boss.Playing = false;

			uiClip["vs"].Scale = 0;

			AddCoroutine(ShowInSceneMessaging("BonusHealth"));

			yield return Coroutine.YieldForFrames(20);

			var healthObj = new BossIntroTweenData() { ShieldValue = 0, BonusValue = 5 };
			float targetShieldHealth = Math.Min(shieldHealthMax, 5);

			// Used for both the update and the complete callbacks, so the final values are always
			// written. It passes the total of all matched tiles to UpdateUI.
			Action updateBonus = delegate
			{
				limitField.SetValue((int)healthObj.BonusValue);
				shieldHealth = healthObj.ShieldValue;
				UpdateUI(savedBaseType + savedTargetType1 + savedTargetType2, 0, health, shieldHealth);
			};

			yield return Coroutine.YieldTween(Tween(healthObj,
				new { ShieldValue = targetShieldHealth, BonusValue = 0f },
				EasingFuncs.Linear(70),
				onUpdate: updateBonus,
				onComplete: updateBonus));

			AddCoroutine(HideInSceneMessaging());

			Tween(uiClip["counter_bg"], new { Scale = 0f }, EasingFuncs.SinEaseIn(15));
			Tween(limitField.DisplayObject, new { Alpha = 0f }, EasingFuncs.Linear(15));

			Tween(uiClip["mangoManLabel"], new { Alpha = 1f }, EasingFuncs.Linear(15), delay: 15);
			Tween(uiClip["enemyLabel"], new { Alpha = 1f }, EasingFuncs.Linear(15), delay: 15);

			yield return Coroutine.YieldTween(Tween(uiClip["vs"], new { Scale = 1f }, EasingFuncs.BackEaseOut(), delay: 15));

			mangoMan.Playing = true;
			boss.Playing = true;

			// The counter and its digits are removed from uiClip once they have faded out, so they
			// do not come back in later steps.
			uiClip.RemoveChild(uiClip["counter_bg"]);
			uiClip.RemoveChild(limitField.DisplayObject);
		}

		/// <summary>
		/// Shows the attack timer, waits for its CountDown animation and then has the boss hit. 34
		/// frames later it deals 2 damage through DamageMangoMan and updates the bars. With no
		/// shield and full health, health goes from 10 to 8 and the bar to -0.8.
		/// </summary>
		private IEnumerator<IYield> BossTimedAttackDemo()
		{
			if (isBossTutorial)
			{
				Tween(autoAttackTimer, new { Scale = 1f, Alpha = 1f }, EasingFuncs.BackEaseOut(15));
				// The demo waits here until the timer's countdown has played through, so the hit
				// lines up with the end of the timer.
				yield return Coroutine.YieldForAnimation(autoAttackTimer, "CountDown");
				PlayBossAnimation("Attack");
				PlaySFX(SFX_PREFIX_BOSS + bossID.ToString() + "_Hit");
				Tween(autoAttackTimer, new { Scale = 0f, Alpha = 0f }, EasingFuncs.BackEaseIn(15));
				yield return Coroutine.YieldForFrames(34);
				DamageMangoMan(2);
				UpdateUI(savedBaseType + savedTargetType1 + savedTargetType2, 0, health, shieldHealth);
				PlayMangoManAnimation("mangoBattleHurt", "mangoBattleIdle");
				PlaySFX(SFX_PREFIX_GAME + "3SkullTiles_2");
			}
		}

		#endregion
	}
}
