/*
 * Drives a single round on a 6x7 grid of Tile objects held column by column in tiles, with the
 * round's limit (moves, frames or health) kept in one health counter. Begin builds the scene,
 * fills the board and strips starting matches, and an intro coroutine then calls EnterReadyState
 * to enable input. A committed drag calls MoveTile; its tween callback runs a MatchTester and
 * either reverts the swap or starts PlayMatchSequence, which hands off to DropTiles. DropTiles
 * loops back into PlayMatchSequence while falling tiles make new matches, otherwise calling
 * OnMoveCompleted, which tests for the end of the round, reshuffles dead boards and advances the
 * mango man hazard. Update ticks the timers each frame, refreshes bars and counters, and removes
 * tiles flagged for removal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Millipede.Core;
using OpenTK;
using TK421;

namespace FreeTheFruit.Core
{
	public class GameScene : FreeTheFruitAppNode
	{
		//
		// Static
		//

		public const int COLUMNS = 6;
		/// <summary>
		/// The grid is COLUMNS lists of ROWS tiles, indexed tiles[x][y] with y = 0 as the top row;
		/// bounds checks, loops and the anvil bottom-row test all depend on these two values.
		/// </summary>
		public const int ROWS = 7;
		public const int PADDING = 16;
		/// <summary>
		/// Each cell steps TILE_SIZE + PADDING = 54 units in TileCoordinatesToPosition. TILE_SIZE
		/// is also the drag length that commits a swipe in onTouchMove and the clamp on how far a
		/// dragged tile follows the finger.
		/// </summary>
		public const int TILE_SIZE = 38;

		private const int TILE_SCORE_MIN = 100;
		private const int TILE_SCORE_MAX = 500;
		private const int TILE_SCORE_INCREMENT = 50;

		/// <summary>
		/// Update ends lights out once lightsOutTick reaches SecondsToFrames of this value. The
		/// tick only advances while touchArea is enabled, so the effect lasts this long in playable
		/// time, not wall time.
		/// </summary>
		private const float LIGHTS_OUT_DURATION = 4.0f;

		/// <summary>
		/// Used as the frame length of anvil fall tweens in PlayMatchSequence and AddAnvil; the
		/// squash sound waits half of it.
		/// </summary>
		public const float TILE_TWEEN_OUT_DURATION = 0.4f;
		private const float TILE_TWEEN_OUT_DELAY = 0.1f;

		/// <summary>
		/// Delay and duration for tiles already on the board sliding down into vacated cells in
		/// DropTiles.
		/// </summary>
		private const float TILE_DROP_DELAY = 0.0f;
		private const float TILE_DROP_DURATION = 0.4f;

		/// <summary>
		/// Delay and duration for freshly spawned tiles falling in from above. DropTiles waits
		/// newTileDropDuration + newTileDropDelay + 1 frames before testing for cascades, so these
		/// must cover the longest drop, including that of existing tiles.
		/// </summary>
		private const float NEW_TILE_DROP_DURATION = 0.5f;
		private const float NEW_TILE_DROP_DELAY = 0.1f;

		private const float SCORE_TWEENOUT_DURATION = 1.0f;

		/// <summary>
		/// Update starts ShowMoveHint whenever moveIdleTick is a multiple of this value, so a hint
		/// repeats every 240 input-enabled frames until a finished move or the hint itself resets
		/// the tick.
		/// </summary>
		private const int HINT_TIMEOUT = 240;

		/// <summary>
		/// Game sounds are built as SFX_PREFIX_GAME plus a name; boss sounds as SFX_PREFIX_BOSS
		/// plus the boss ID plus a suffix. Prepare requires both prefixes.
		/// </summary>
		private static string SFX_PREFIX_GAME = "BOOST_FTF_SFX_Game_";
		private static string SFX_PREFIX_BOSS = "BOOST_FTF_SFX_";

		//
		// Instance
		//

		private List<List<Tile>> tiles = new List<List<Tile>>(COLUMNS);
		/// <summary>
		/// These category lists mirror tiles currently on the grid so AddTile can enforce the
		/// target and enemy caps and the hazards can find anvils and rogues.
		/// RemoveTileFromCategoryList is called whenever a tile leaves the grid so their counts
		/// stay in step.
		/// </summary>
		private List<Tile> targetTiles = new List<Tile>();
		private List<Tile> enemyTiles = new List<Tile>();
		private List<Tile> anvilTiles = new List<Tile>();
		/// <summary>
		/// A rogue tile is created from the base set, so it sits in rogueTiles alone and not in the
		/// target or enemy lists.
		/// </summary>
		private List<Tile> rogueTiles = new List<Tile>();

		private Stage stage;
		private LevelRules levelRules;
		/// <summary>
		/// Chooses the rules, the UI template, the characters on stage, the health bars and the
		/// end-of-round flow.
		/// </summary>
		private bool isBossRound;

		private DisplayObject sceneLayer;
		private Block1138DisplayObject sceneMask;
		private Block1138DisplayObject lightsOutSceneOverlay;
		private Block1138DisplayObject lightsOutGameOverlay;

		private AnimatedDisplayObject mangoMan;
		private AnimatedDisplayObject boss;

		private DisplayObject tileLayer;
		private DisplayObject tileBackgroundLayer;

		private AnimatedDisplayObject inSceneMessageClip;
		private AnimatedDisplayObject inGameMessageClip;

		private DisplayObject bgFruitRearMound;
		private DisplayObject bgFruitFrontMound;

		/// <summary>
		/// Running total of tiles spawned this round. It serves as the pacing clock for target,
		/// enemy and mango man spawns, which compare it against their next*SpawnIndex fields.
		/// </summary>
		private int tilesUsedCount;
		/// <summary>
		/// Tile counts at which the next target, enemy or mango man action may spawn; each is
		/// pushed forward whenever one spawns.
		/// </summary>
		private int nextTargetSpawnIndex;
		private int nextEnemySpawnIndex;
		private int nextMangoManSpawnIndex;

		private TouchArea touchArea;
		private TouchArea hintTouchArea;

		/// <summary>
		/// Set on touch down, cleared on touch up or when MoveTile commits a user move; onTouchMove
		/// ignores input while it is null.
		/// </summary>
		private Tile draggedTile;

		// ui
		private DisplayObject uiClip;

		private Button pauseButton;

		private DisplayObject enemyHealthBar;
		private DisplayObject enemyHealthLayer;
		private DisplayObject healthBar;
		private DisplayObject playerHealthLayer;

		private DisplayObject shieldBar;
		private DisplayObject playerShieldLayer;

		private AnimatedDisplayObject autoAttackTimer;

		private NumberField limitField;
		private NumberField target1Field;
		private NumberField target2Field;

		// states
		private int savedBaseType;
		private int savedTargetType1;
		private int savedTargetType2;

		/// <summary>
		/// One counter serves every limit type: moves left for Moves, frames left for Time, and hit
		/// points for Health. Update, GetBonusValue and the tracking stats read it according to
		/// LimitType.
		/// </summary>
		private int health;
		private int healthMax;
		/// <summary>
		/// Absorbs enemy damage before health in DamageMangoMan. It is filled only by the boss
		/// intro bonus, capped at shieldHealthMax, and may go below zero after an overflowing hit.
		/// </summary>
		private float shieldHealth;
		private int shieldHealthMax = 10;

		/// <summary>
		/// Frames elapsed since lights out began; reset in StartMangoManLightsOut and compared
		/// against LIGHTS_OUT_DURATION in Update.
		/// </summary>
		private int lightsOutTick;

		/// <summary>
		/// Set at the end of each PlayMatchSequence from the scoring mode; once true, Update stops
		/// ticking timers and TestIsRoundFinished reports success.
		/// </summary>
		private bool isTargetReached;

		/// <summary>
		/// Set only by TestIsRoundFinished so failure is handled once even though Update and
		/// OnMoveCompleted can both test it.
		/// </summary>
		private bool isGameOver;
		/// <summary>
		/// Reset by each user move and incremented by each DropTiles pass, so the first match
		/// sequence of a move sees 0. It selects the cascade feedback label, the mango man rummage
		/// side and the combo sound letter.
		/// </summary>
		private int cascadesInTurn;

		// feedback
		private List<string> cascadeLabels;

		// mechanic flags
		private bool isCascadeEnabled = true;
		/// <summary>
		/// Raised by AddTile when the first rogue spawns and the player has not seen its hint;
		/// OnMoveCompleted shows the hint and clears it.
		/// </summary>
		private bool flagShowRogueFruitHint;
		/// <summary>
		/// Shared by the five-second and last-move warnings, so at most one warning appears per
		/// round.
		/// </summary>
		private bool hasShownMoveWarning;

		// hints
		private int moveIdleTick;
		/// <summary>
		/// Rebuilt by CheckMovesPossible after every move and reshuffle; ShowMoveHint asks it for a
		/// tile that can make a move.
		/// </summary>
		private MoveTester moveTester;

		// fruit throw node
		private ThrowingFruitNode throwingFruitNode;

		// health bar mask
		private RenderTextureDisplayObject playerHealthMasked;
		private RenderTextureDisplayObject enemyHealthMasked;
		private RenderTextureDisplayObject shieldHealthMasked;

		/// <summary>
		/// Reset at the start of every Update and set only when a bar's scale changes, so the
		/// masked bar textures are re-rendered only on frames where a value moved.
		/// </summary>
		private bool redrawHealthMask;
		private bool redrawEnemyHealthMask;
		private bool redrawShieldHealthMask;

		// tracking
		private Point dragDirection = new Point();

		// gameplay helpers
		private List<Tile> toDispose = new List<Tile>();

		// mangoman
		private bool isLightOn
		{
			get
			{
				// Lights count as off from the moment a LightsOut action is assigned, before
				// StartMangoManLightsOut has finished its animation and set Began.
				return currentMangoManAction == null || currentMangoManAction.Type != MangoManActionType.LightsOut;
			}
		}

		/// <summary>
		/// At most one mango man action is active; null means none. Began tells whether its effect
		/// has actually landed, which UpdateMangoManAction uses to count turns and to decide when
		/// input returns.
		/// </summary>
		private MangoManAction currentMangoManAction;

		/// <summary>
		/// Completed moves since the current action began; compared with the action's
		/// TurnsDuration.
		/// </summary>
		private int mangoManActionTurn;

		/// <summary>
		/// Frames since the last boss timed attack; the attack fires when it reaches the level's
		/// TimedAttackInterval.
		/// </summary>
		private int attackTimerTick;

		// unlocks
		private readonly UnlockCodeViewModel unlockCode;
		/// <summary>
		/// Snapshot of the unlock code taken in the constructor; it decides power-ups in Prepare
		/// and AddTile and the message shown after the intro.
		/// </summary>
		private readonly UnlockCodes unlockCodeForMessaging;

		//
		// Lifecycle
		//

		public GameScene(Stage currentStage, bool playBossRound)
		{
			isBossRound = playBossRound;
			stage = currentStage;
			if (isBossRound)
			{
				App.PlayBossBattleMusic();
			}

			// A boss round uses the stage's boss rules; a normal round uses its round-one rules,
			// which also differ in UI and win flow.
			levelRules = isBossRound ? stage.BossBattleRules : stage.Round1Rules;

			// A time limit is converted to frames so Update can subtract one per frame; other
			// limits are used as they stand.
			if (levelRules.LimitType == LimitType.Time)
			{
				health = healthMax = SecondsToFrames(levelRules.LimitValue);
			}
			else
			{
				health = healthMax = levelRules.LimitValue;
			}

			// The unlock view model comes from the service container; Prepare calls Activated on
			// it for the codes applied in this scene.
			unlockCode = IoC.Resolve<UnlockCodeViewModel>();

			unlockCodeForMessaging = unlockCode.HasUnlockCode ? unlockCode.Current.Code : UnlockCodes.None;
		}

		public override void Prepare()
		{
			base.Prepare();

			RequireSFXPrefix(SFX_PREFIX_GAME, 1);
			RequireSFXPrefix(SFX_PREFIX_BOSS + "Boss", 1);

			RequireLibrary("game", string.Empty, true, true);
			// Loads the library for the current boss, prefixed by its ID, because scene
			// backgrounds and boss characters are looked up as BossID + "_" + template name.
			RequireLibrary(stage.BossID.ToString().ToLower(), stage.BossID.ToString() + "_", true, true);

			// apply unlock powerups
			switch (unlockCodeForMessaging)
			{
				case UnlockCodes.ExtraMoves:

					// ExtraMoves replaces the starting limit with LimitValue + 5, e.g. 20 moves
					// becomes 25 (a time limit gets 5 more seconds, in frames), and resets
					// healthMax too so bar and tracking percentages stay relative to the new value.
					health = healthMax = levelRules.LimitType == LimitType.Time ? SecondsToFrames(levelRules.LimitValue + UnlockCodeViewModel.ExtraMoves) : levelRules.LimitValue + UnlockCodeViewModel.ExtraMoves;
					unlockCode.Activated();

					break;
				// Supernovas is only activated here; its effect comes later in AddTile, where
				// spawned target tiles may become bomb or magnet power-ups. Other codes are not
				// applied in this method.
				case UnlockCodes.Supernovas:
					unlockCode.Activated();
					break;
			}
		}

		public override void Update()
		{
			base.Update();

			// refresh healthbar masks
			redrawHealthMask = redrawEnemyHealthMask = redrawShieldHealthMask = false;

			// Is user playing ?
			if (!isGameOver && !isTargetReached)
			{
				// Everything in this block runs only while input is enabled, so the countdown,
				// lights out, hint and boss attack timers all pause during animations, intros and
				// hint dialogs.
				if (touchArea.Enabled)
				{
					// Tick down time as countdown only
					if (levelRules.LimitType == LimitType.Time)
					{
						if (health > 0)
							health--;
					}

					// check lights out counter
					if (!isLightOn)
					{
						lightsOutTick++;
						// Compared for exact equality with the frame count, which works because
						// the tick rises by one per frame and is reset when lights out starts.
						if (lightsOutTick == SecondsToFrames(LIGHTS_OUT_DURATION))
						{
							EndMangoManLightsOut();
						}
					}

					// update hint timeout
					moveIdleTick++;
					// The first hint appears after HINT_TIMEOUT idle frames and repeats at each
					// further multiple until the tick is reset.
					if (moveIdleTick % HINT_TIMEOUT == 0)
					{
						AddCoroutine(ShowMoveHint());
					}

					if (isBossRound)
					{
						attackTimerTick++;
						// Fraction of the attack interval elapsed, e.g. interval 600 and tick 300
						// give 0.5, which shows the timer clip at its halfway frame.
						float timerPercent = (float)attackTimerTick / (float)levelRules.TimedAttackInterval;

						autoAttackTimer.GotoAndStop((int)(timerPercent * autoAttackTimer.TotalFrames));

						// When the tick reaches the interval the attack coroutine starts;
						// PlayTimedAttack disables input at once, which stops this block from
						// ticking further.
						if (timerPercent == 1.0f)
						{
							AddCoroutine(PlayTimedAttack());
						}
					}
				}

				// Is time up ?
				if (health <= 0)
				{
					// Clamps the counter at zero so the display and tracking never show a negative
					// limit.
					health = 0;

					// The end-of-round test runs here only while input is enabled; a limit reached
					// during a cascade is picked up instead by OnMoveCompleted.
					if (touchArea.Enabled)
						TestIsRoundFinished();
				}
			}

			// Update progress bar
			if (levelRules.LimitType == LimitType.Health)
			{
				// progress bars
				int target = levelRules.TargetValue;
				// In Health mode the enemy bar shows fruit still to be rescued. AnyTiles counts
				// every saved fruit; TargetTiles counts each target type only up to TargetValue
				// and doubles the target when there are two types. Example: target 20 with two
				// types, saved 25 and 5, gives min(20,25) + min(20,5) = 25 of 40, so the enemy bar
				// sits at (40 - 25) / 40 = 0.375.
				int totalRescued = 0;
				if (levelRules.ScoringMode == ScoringMode.AnyTiles)
				{
					totalRescued = savedBaseType + savedTargetType1 + savedTargetType2;
				}
				else
				{
					totalRescued = Math.Min(target, savedTargetType1) + Math.Min(target, savedTargetType2);
					if (levelRules.TargetTileType2 != TileType.None)
					{
						target = levelRules.TargetValue * 2;
					}
				}

				float rescuedHealthPercent = Math.Max(0f, Math.Min(1f, ((float)target - (float)totalRescued) / target));
				// The player and shield bars are placed at X equal to their width, so a negative
				// scale draws them leftwards from their right edge; e.g. health 30 of 40 gives
				// ScaleX -0.75.
				float playerHealthPercent = -Math.Max(0, Math.Min(1, (float)health / (float)healthMax));
				float shieldPercent = -Math.Max(0, Math.Min(1, shieldHealth / shieldHealthMax));

				// Each bar's scale is written only on change, and only then is its mask texture
				// marked for redraw below.
				if (rescuedHealthPercent != enemyHealthBar.ScaleX)
				{
					enemyHealthBar.ScaleX = rescuedHealthPercent;
					redrawEnemyHealthMask = true;
				}

				if (playerHealthPercent != healthBar.ScaleX)
				{
					healthBar.ScaleX = playerHealthPercent;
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
				// update health counter
				int displayHealth = health;
				if (levelRules.LimitType == LimitType.Time)
				{
					// The frame countdown is shown in whole seconds by dividing by 60, e.g. 615
					// frames shows 10.
					displayHealth = displayHealth / 60;

					if (displayHealth < 11)
					{
						// Below 11 seconds a beep plays each time the displayed second changes,
						// comparing against the value the field still holds from the previous
						// frame.
						if (displayHealth != limitField.GetIntegerValue())
						{
							PlaySFX(SFX_PREFIX_GAME + "MM_10secCount_opt8_singlebeep", 1f, 0f);

							if (displayHealth == 5 && !hasShownMoveWarning)
							{
								AddCoroutine(ShowSpecialHint("Warning5Seconds", false));
								hasShownMoveWarning = true;
							}
						}
					}
				}

				if (levelRules.LimitType == LimitType.Moves)
				{
					// In a moves round the warning shows when one move is left, unless the time
					// warning flag has already been used.
					if (displayHealth == 1 && !hasShownMoveWarning)
					{
						AddCoroutine(ShowSpecialHint("WarningLastMove", false));
						hasShownMoveWarning = true;
					}
				}

				limitField.SetValue(displayHealth);

				// update score counters
				target1Field.SetValue(savedTargetType1 + "/" + levelRules.TargetValue);
				if (levelRules.TargetTileType2 != TileType.None)
				{
					target2Field.SetValue(savedTargetType2 + "/" + levelRules.TargetValue);
				}
			}

			// run refreshed healthbar masks if needed
			if (redrawHealthMask && playerHealthMasked != null)
			{
				// The bar layer is shown only for the moment it is rendered into its texture, then
				// hidden again so only the masked copy is seen.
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

			// update level background progress
			float gameProgress = 0f;
			// Background mound progress runs from 0 to 1; with two target types the two fractions
			// are multiplied, e.g. 0.5 and 0.8 give 0.4, so both must be complete to reach 1.
			if (levelRules.ScoringMode == ScoringMode.AnyTiles)
			{
				gameProgress = Math.Min((float)(savedBaseType + savedTargetType1 + savedTargetType2) / (float)levelRules.TargetValue, 1f);
			}
			else
			{ 
				gameProgress = Math.Min((float)savedTargetType1 / (float)levelRules.TargetValue, 1f);
				if (levelRules.TargetTileTypes == 2)
				{
					gameProgress *= Math.Min((float)savedTargetType2 / (float)levelRules.TargetValue, 1f);
				}
			}

			if (gameProgress > 0f)
			{
				// lower positions mean higher on screen
				float targetFrontY = 340f - (200f * gameProgress);
				// At full progress the front mound rises from 340 to 140 and the rear from 160 to
				// 40; each frame closes 10% and 5% of the remaining gap, so the rear mound trails
				// behind.
				float targetRearY = 160f - (120f * gameProgress);

				if (bgFruitFrontMound.Y != targetFrontY)
				{
					bgFruitFrontMound.Y += (targetFrontY - bgFruitFrontMound.Y) * 0.1f;
				}

				if (bgFruitRearMound.Y != targetRearY)
				{
					bgFruitRearMound.Y += (targetRearY - bgFruitRearMound.Y) * 0.05f;
				}
			}
			else
			{
				// With no progress the mounds snap back to their starting heights instead of
				// easing.
				bgFruitFrontMound.Y = 340f;
				bgFruitRearMound.Y = 160f;
			}

			// clear tiles queued for disposal
			for (int i = 0; i < Children.Count; i++)
			{
				// Flagged tiles are collected first and removed afterwards so Children is not
				// modified while it is being iterated; toDispose is cleared for reuse each frame.
				if (Children[i] is Tile && (Children[i] as Tile).FlagForRemoval)
				{
					toDispose.Add((Children[i] as Tile));
				}
			}

			foreach (Tile toRemove in toDispose)
			{
				Remove(toRemove);
			}

			toDispose.Clear();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		//
		// App Node
		//

		public override void Begin()
		{
			// Start-of-round analytics record the limit, the target and the number of target fruit
			// types, tagged by stage and round type through GetTrackingTag.
			Dictionary<string, string> tracking = new Dictionary<string, string>();

			tracking["LimitType"] = levelRules.LimitType.ToString();
			tracking["LimitAmount"] = levelRules.LimitValue.ToString();
			tracking["TargetAmount"] = levelRules.TargetValue.ToString();
			tracking["NumberOfTargetFruitTypes"] = levelRules.TargetTileTypes.ToString();

			Analytics.Instance.TrackEvent(GetTrackingTag("start_game_"), tracking);
			Analytics.Instance.TrackPage(GetTrackingTag("game_"));

			DisplayObject bgDivider = graphicsEngine.LoadFromTemplate("BackgroundDivider");

			// slight wider to cover sub pixel gaps
			bgDivider.Scale = (graphicsEngine.Screen.Width + 5) / bgDivider.GetBounds(null).Width;
			// The divider sits at Y 205, the line between the scene above and the board below; the
			// background, snow and scene mask are positioned from it.
			bgDivider.Y = 205;
			View.AddChild(bgDivider);

			// gradient background
			DisplayObject gameBackground = graphicsEngine.LoadFromTemplate("GameBackground");

			// adjust scale to fill screen width, make wider to eliminate rounding issues with pixels not rendering
			RectangleF gameBgBounds = gameBackground.GetBounds(null);
			// Stretches the gradient to the screen width plus a small extra scale so no column of
			// pixels is left uncovered.
			gameBackground.ScaleX = graphicsEngine.Screen.Width / gameBgBounds.Width + 0.05f;
			gameBackground.Y = bgDivider.GetBounds(View).Bottom - 4;

			// get to adjust vignette stretch
			DisplayObject vignette = gameBackground["vignette"];
			// The vignette's unscaled height is its bounds divided by its current ScaleY, so the
			// new ScaleY stretches it exactly from the background's top to the bottom of the
			// screen.
			vignette.ScaleY = (graphicsEngine.Screen.Height - gameBackground.Y) / (vignette.GetBounds(null).Height / vignette.ScaleY);

			// background
			bgFruitRearMound = gameBackground["mound_rear"];

			// put blocker behind to cover stretching
			RectangleF bounds = bgFruitRearMound.GetBounds(null);
			// A solid block behind each mound, starting just above its bottom edge, so the area
			// beneath stays filled as Update raises the mound with game progress.
			bgFruitRearMound.InsertChildAt(new Block1138DisplayObject(new Vector2(bounds.Left, bounds.Height - 3), new Vector2(bounds.Width, graphicsEngine.Screen.Height - 200), Colours.GameBGFruitMoundRear), 0);

			bgFruitFrontMound = gameBackground["mound_front"];

			// put blocker behind to cover stretching
			bounds = bgFruitFrontMound.GetBounds(null);
			bgFruitFrontMound.InsertChildAt(new Block1138DisplayObject(new Vector2(bounds.Left, bounds.Height - 3), new Vector2(bounds.Width, graphicsEngine.Screen.Height - 200), Colours.GameBGFruitMoundFront), 0);

			// solid background in case gradient doesn't fill
			Block1138DisplayObject background = new Block1138DisplayObject(new Vector2(0, 0), new Vector2(graphicsEngine.Screen.Width, graphicsEngine.Screen.Height - 207), Colours.GameBGSolid);
			gameBackground.InsertChildAt(background, 0);

			// full screen overlay to apply lights out effect to
			lightsOutGameOverlay = new Block1138DisplayObject(new Vector2(0, 0), new Vector2(graphicsEngine.Screen.Width, graphicsEngine.Screen.Height), Color.Black);
			// Starts transparent; StartMangoManLightsOut fades it in over the board area and
			// EndMangoManLightsOut fades it out.
			lightsOutGameOverlay.Alpha = 0;
			// Offsets the overlay by the background's X so it starts at the screen's left edge
			// even though it is a child of the background.
			lightsOutGameOverlay.X = -gameBackground.X;
			gameBackground.AddChild(lightsOutGameOverlay);

			// background and tiles
			tileBackgroundLayer = new DisplayObject();
			tileLayer = new DisplayObject();

			// scene details
			CreateSceneLayer();

			// add game background
			View.AddChild(gameBackground);

			// foreground
			mangoMan = graphicsEngine.LoadFromTemplate("LargeChar") as AnimatedDisplayObject;
			// Default placement for the mango man; a boss round moves him 70 units left to make
			// room for the boss.
			mangoMan.Position = new PointF(sceneLayer.GetBounds(null).Width * 0.5f, 200);
			PlayMangoManAnimation("mangoStillIdle");

			View.AddChild(bgDivider);

			// snowy effect over rocks
			DisplayObject snow = graphicsEngine.LoadFromTemplate("Snow");

			// adjust scale to fill screen width, make wider to eliminate rounding issues with pixels not rendering
			snow.Scale = graphicsEngine.Screen.Width / gameBgBounds.Width + 0.015f;
			snow.Y = bgDivider.Y - 2;

			// snow bg tint
			float targetHeight = (graphicsEngine.Screen.Height - snow.Y) / snow.Scale;
			// The snow clip is scaled, so the target height is divided by its Scale to land the
			// bottom pieces at the screen's bottom edge in local units; the middle pieces go
			// halfway.
			snow.GetByInstanceName("snow_bottom_left").Y = targetHeight;
			snow.GetByInstanceName("snow_bottom_centre").Y = targetHeight;
			snow.GetByInstanceName("snow_bottom_right").Y = targetHeight;
			snow.GetByInstanceName("snow_middle_left").Y = targetHeight / 2;
			snow.GetByInstanceName("snow_middle_right").Y = targetHeight / 2;

			View.AddChild(snow);

			// Scene mask
			sceneMask = new Block1138DisplayObject(new RectangleF(0, 0, graphicsEngine.Screen.Width, 205 + bgDivider.GetBounds(null).Height * 0.5f), Color.Red);
			// The scene mask covers the scene down to the middle of the divider and stays
			// invisible until OnGameFail flashes it with additive blending.
			View.InsertBelow(sceneMask, bgDivider);

			// Same bounds as the scene mask; it dims the scene during the boss intro and darkens
			// it during lights out.
			lightsOutSceneOverlay = new Block1138DisplayObject(sceneMask.GetBounds(null), Color.Black);
			lightsOutSceneOverlay.Alpha = 0;
			View.InsertBelow(lightsOutSceneOverlay, bgDivider);

			sceneMask.Alpha = 0;

			// UI
			switch (levelRules.LimitType)
			{
				case LimitType.Health:
					uiClip = graphicsEngine.LibraryManager.LoadFromTemplate("GameUIBattle");
					break;
				case LimitType.Moves:
					uiClip = graphicsEngine.LibraryManager.LoadFromTemplate("GameUIRound1");
					break;
				default:
					uiClip = graphicsEngine.LibraryManager.LoadFromTemplate("GameUIRound1");
					// Time rounds reuse the round-one UI and switch the counter's label to its
					// seconds frame.
					var seconds = uiClip["counter_bg"]["label"] as AnimatedDisplayObject;
					seconds.GotoAndStop("seconds");
					break;
			}

			View.AddChild(uiClip);
			AlignToScreen(uiClip, Alignment.Centre, Alignment.None);

			// The spacer child, when present, is removed from the loaded UI.
			if (uiClip["spacer"] != null)
			{
				uiClip["spacer"].RemoveFromParent();
			}

			// align to scene layer to check under the wall
			var boxes = sceneLayer["boxes"];

			// level counter
			var limitRect = uiClip["counter_bg"].GetBounds(uiClip);
			// The counter shows the remaining limit in normal rounds; in a boss round it shows the
			// carried-over bonus during the intro and is removed afterwards.
			limitField = new NumberField(uiClip["counter"], "DigitViewPlump", limitRect);
			limitField.Spacing = 1f;
			Add(limitField);

			if (isBossRound)
			{
				// Player
				sceneLayer.AddChild(mangoMan);
				// In a boss round both characters stand on the scene layer, mango man left of
				// centre and the boss right of it.
				mangoMan.Position = new PointF(sceneLayer.GetBounds(null).Width * 0.5f - 70, 200);
				PlayMangoManAnimation("mangoBattleIdle");

				// Boss
				boss = graphicsEngine.LoadFromTemplate(stage.BossID + "_LargeChar") as AnimatedDisplayObject;
				boss.Position = new PointF(sceneLayer.GetBounds(null).Width * 0.5f + 60, 200);
				sceneLayer.AddChild(boss);
				PlaySFX(SFX_PREFIX_BOSS + stage.BossID + "_Appear_WithVocal", 1f, 0f);

				(uiClip["enemyLabel"] as AnimatedDisplayObject).GotoAndStop(stage.BossID.ToString());
				(uiClip["enemyIcon"] as AnimatedDisplayObject).GotoAndStop(stage.BossID.ToString());

				// attack timer
				autoAttackTimer = uiClip["attackTimer"] as AnimatedDisplayObject;
				// The attack timer starts hidden; EnterReadyState pops it in and match sequences
				// and attacks hide it again.
				autoAttackTimer.Scale = 0;
				autoAttackTimer.Alpha = 0;

				// The boxes clip is dropped in a boss round; in a normal round it is kept and the
				// mango man and thrown fruit are layered below it.
				boxes.RemoveFromParent();

				// health masks
				InitHealthBarMasks();
			}
			else
			{
				sceneLayer.InsertBelow(mangoMan, boxes);

				// target hud
				DisplayObject target1 = uiClip["counter1"];
				// The target counters are moved onto View at fixed positions near the top left, so
				// they are no longer positioned by the UI clip.
				View.AddChild(target1);
				target1.X = 14;
				target1.Y = 14;

				DisplayObject target2 = uiClip["counter2"];
				View.AddChild(target2);
				target2.X = 14;
				target2.Y = 48;

				AnimatedDisplayObject icon = target1["icon"] as AnimatedDisplayObject;
				icon.GotoAndStop(levelRules.TargetTileType1.ToString());

				// score counters
				target1Field = new NumberField(target1["numberFieldView"], "DigitViewRouter", new RectangleF(33, 0, 45, 0));
				target1Field.Spacing = 1.5f;
				Add(target1Field);

				// With fewer than two target types the second counter is hidden and target2Field
				// stays null; Update writes it only when a second target type is set.
				if (levelRules.TargetTileTypes < 2)
				{
					target2.Visible = false;
				}
				else
				{
					icon = target2["icon"] as AnimatedDisplayObject;
					icon.GotoAndStop(levelRules.TargetTileType2.ToString());

					target2Field = new NumberField(target2["numberFieldView"], "DigitViewRouter", new RectangleF(33, 0, 45, 0));
					target2Field.Spacing = 1.5f;
					Add(target2Field);
				}

				// fruit throwing generator clip
				throwingFruitNode = new ThrowingFruitNode();
				// The fruit-throwing node is only created in normal rounds; PlayMatchSequence
				// checks it for null before throwing.
				Add(throwingFruitNode);
				sceneLayer.InsertBelow(throwingFruitNode.View, boxes);
			}

			// info / settings button
			DisplayObject pauseButtonView = graphicsEngine.LoadFromTemplate("ButtonPause");
			View.AddChild(pauseButtonView);
			AlignToScreen(pauseButtonView, Alignment.Right, Alignment.Top, 14f);

			// The pause button opens the how-to-play pause screen matching the round type.
			pauseButton = AddButton(pauseButtonView, 25f, delegate ()
			{
				OnPauseButton();
			});

			// populate the stage
			for (int column = 0; column < COLUMNS; column++) // x
			{
				// Columns are built left to right and rows top to bottom, matching the tiles[x][y]
				// layout used everywhere else.
				List<Tile> newColumn = new List<Tile>();

				for (int row = 0; row < ROWS; row++) // y
				{
					// AddTile picks target, enemy or base fruit using the spawn pacing, and
					// tilesUsedCount rises per tile, so spawn indices also apply to the opening
					// board.
					Tile tile = AddTile(column, row);

					tile.View.Position = TileCoordinatesToPosition(column, row);

					tileLayer.AddChild(tile.View);
					newColumn.Add(tile);

					tilesUsedCount++;
				}

				tiles.Add(newColumn);
			}

			// overwrite matches
			ClearMatches();

			// cascade if no moves available
			AddCoroutine(CheckMovesPossible(false));

			// touch area to block input during animations
			touchArea = AddTouchArea(View, new RectangleF(0, 0, graphicsEngine.Screen.Width, graphicsEngine.Screen.Height));
			// The board touch area spans the whole screen; handlers hit-test against tile
			// positions themselves.
			touchArea.OnTouchCancel += onTouchCancel;
			touchArea.OnTouchDown += onTouchDown;
			touchArea.OnTouchMove += onTouchMove;
			touchArea.OnTouchUp += onTouchUp;
			// Input stays off through the intro; the intro coroutine enables it through
			// EnterReadyState.
			touchArea.Enabled = false;

			// A second full-screen area, enabled only while a touch-to-dismiss hint is up; any tap
			// hides the hint and disables it again.
			hintTouchArea = AddTouchArea(View, new RectangleF(0, 0, graphicsEngine.Screen.Width, graphicsEngine.Screen.Height));
			hintTouchArea.OnTouchDown += onHintTouchDown;
			hintTouchArea.Enabled = false;

			// layout
			View.AddChild(tileBackgroundLayer);
			View.AddChild(tileLayer);

			// The board is centred and nudged 100 units down, and the background layer takes this
			// final position before the tile layer is pushed a full screen height off the bottom
			// for the intro to slide back up.
			AlignToScreen(tileLayer, Alignment.Centre, Alignment.Centre);
			tileLayer.Y += 100;

			tileBackgroundLayer.Position = tileLayer.Position;

			tileLayer.Y += graphicsEngine.Screen.Height;

			// Each intro tweens the tile layer back up by Screen.Height and then calls
			// EnterReadyState.
			if (isBossRound)
			{
				AddCoroutine(BossBattleIntro());
			}
			else
			{
				AddCoroutine(Round1Intro());
			}
		}

		//
		// Tutorial Menus
		//

		private void OnPauseButton()
		{
			// auto disable pause to fix spam click
			pauseButton.Enabled = false;

			// Disables the button for 30 frames so repeated taps cannot open the pause screen more
			// than once.
			Dispatch.InFrames(30, delegate ()
			{
				pauseButton.Enabled = true;
			});

			// open app node
			AppScreenData data = new AppScreenData()
			{
				Title = "How to play",
				Content = isBossRound ? AppContent.HowToPlayRound2 : AppContent.HowToPlayRound1,
				IconImage = "pause_info",
				HideImage = true
			};

			App.JumpToScreen(AppScreens.Pause, data);
		}

		//
		// Layout and tile strucutres
		//

		private void CreateSceneLayer()
		{
			// load the scene background and align the leftmost edge on screen
			sceneLayer = graphicsEngine.LoadFromTemplate(stage.BossID.ToString() + "_SceneBackground");
			// The scene background is loaded per boss from the library required in Prepare.
			View.AddChild(sceneLayer);

			// scale the background to fit screen width, adding a little extra to eliminate rounding gaps
			RectangleF backgroundBounds = sceneLayer.GetBounds(null);
			// Only a background narrower than the screen is stretched, child by child, with a
			// small extra scale to cover rounding gaps.
			if (backgroundBounds.Width < Screen.Width)
			{
				foreach (DisplayObject child in sceneLayer.Children)
				{
					child.ScaleX = Screen.Width / backgroundBounds.Width + 0.04f;
				}
			}

			AlignToScreen(sceneLayer, Alignment.Centre, Alignment.None);
			sceneLayer.Y = 0;

			// remove irrelevant clip layers
			DisplayObject roundBgClip = sceneLayer["boss_bg"];
			// A boss round keeps the child named "boss_bg" and drops "bg_shapes"; a normal round
			// does the reverse. The variable names are the other way round to the child names, so
			// follow the child names.
			DisplayObject bossBgClip = sceneLayer["bg_shapes"];

			DisplayObject toKeep = bossBgClip;

			if (isBossRound)
			{
				toKeep = roundBgClip;
				bossBgClip.RemoveFromParent();
			}
			else
			{
				roundBgClip.RemoveFromParent();
			}

			// speed up the background rain
			if (toKeep["rain"] != null)
			{
				// Any rain clip in the kept layer plays at three times normal speed.
				AnimatedDisplayObject rain = (AnimatedDisplayObject)toKeep["rain"];
				rain.PlaybackSpeed = 3;
			}

		}

		//
		// Intro animations
		//

		private IEnumerator<IYield> Round1Intro()
		{
			// hide second target id for tutorial
			View["counter2"].Visible = false;

			// show header
			AddCoroutine(ShowInGameMessaging("ObjectiveHint"));

			// In TargetTiles mode each target icon bounces four times, 10 units up and back over
			// 25 frames each way, with the second icon revealed and bounced after the first.
			if (levelRules.ScoringMode == ScoringMode.TargetTiles)
			{
				// animate counter / counter2 and reveal counter2 second pass if needed
				var icon = View["counter1"]["icon"];
				var targetY = icon.Y;

				yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY - 10 }, EasingFuncs.SinEaseOut(25)));
				yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY }, EasingFuncs.SinEaseIn(25)));
				yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY - 10 }, EasingFuncs.SinEaseOut(25)));
				yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY }, EasingFuncs.SinEaseIn(25)));
				yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY - 10 }, EasingFuncs.SinEaseOut(25)));
				yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY }, EasingFuncs.SinEaseIn(25)));
				yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY - 10 }, EasingFuncs.SinEaseOut(25)));
				yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY }, EasingFuncs.SinEaseIn(25)));

				if (levelRules.TargetTileTypes > 1)
				{
					View["counter2"].Visible = true;

					icon = View["counter2"]["icon"];
					targetY = icon.Y;

					yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY - 10 }, EasingFuncs.SinEaseOut(25)));
					yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY }, EasingFuncs.SinEaseIn(25)));
					yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY - 10 }, EasingFuncs.SinEaseOut(25)));
					yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY }, EasingFuncs.SinEaseIn(25)));
					yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY - 10 }, EasingFuncs.SinEaseOut(25)));
					yield return Coroutine.YieldTween(Tween(icon, new { Y = targetY }, EasingFuncs.SinEaseIn(25)));
				}
			}

			// hide tutorial
			AddCoroutine(HideInGameMessaging());

			// move layers to reveal
			yield return Coroutine.YieldTween(Tween(tileLayer, new { Y = tileLayer.Y + -Screen.Height }, EasingFuncs.SinEaseOut(15)));

			// check state properly updates too after move underway
			EnterReadyState();

			// unlocks
			AddCoroutine(ShowUnlockCodeMessaging());
		}

		private IEnumerator<IYield> ShowUnlockCodeMessaging()
		{
			// With no unlock code nothing is shown; the intro still finishes normally.
			if (unlockCodeForMessaging == UnlockCodes.None)
			{
				yield break;
			}

			string frameLabel = string.Empty;

			// Supernovas maps to the "Supernova" frame; DoubleFruit, ExtraMoves and ExtraLife use
			// their enum names; any other code leaves the label empty and no message appears.
			switch (unlockCodeForMessaging)
			{
				case UnlockCodes.Supernovas:
					frameLabel = "Supernova";
					break;
				case UnlockCodes.DoubleFruit:
				case UnlockCodes.ExtraMoves:
				case UnlockCodes.ExtraLife:
					frameLabel = unlockCodeForMessaging.ToString();
					break;
			}

			if (!string.IsNullOrEmpty(frameLabel))
			{
				AddCoroutine(ShowInSceneMessaging(frameLabel));

				// The unlock message stays for four seconds before it is hidden.
				yield return Coroutine.YieldForSeconds(4f);

				AddCoroutine(HideInSceneMessaging());
			}
		}

		private IEnumerator<IYield> BossBattleIntro()
		{
			var fight = uiClip["fight"] as AnimatedDisplayObject;

			// hide everything until drop intro happens
			var label = uiClip["counter_bg"]["label"] as AnimatedDisplayObject;
			uiClip["counter_bg"].Scale = 0;
			// The counter shows the bonus carried from round one, which GetBonusValue stored in
			// seconds for a time round, so the label follows Round1Rules and not the boss rules.
			if (stage.Round1Rules.LimitType == LimitType.Time)
			{
				label.GotoAndStop("seconds");
			}

			limitField.DisplayObject.Alpha = 0;
			// The counter starts at the carried bonus and is counted down to zero while the shield
			// fills.
			limitField.SetValue(stage.BossBattleBonus);

			uiClip["mangoManLabel"].Alpha = 0;
			uiClip["enemyLabel"].Alpha = 0;

			// enemy intro
			yield return Coroutine.YieldForAnimation(boss, "Drop");
			boss.GotoAndPlay("Idle");

			// graduallly bring light in
			Tween(lightsOutSceneOverlay, new { Alpha = 0.5f }, EasingFuncs.SinEaseIn(15));

			// game bonus intro
			if (stage.BossBattleBonus > 0)
			{
				// freeze all animations temporarily
				mangoMan.Playing = false;
				// Both characters are frozen while the bonus converts into shield and are released
				// after the versus banner.
				boss.Playing = false;
				uiClip["vs"].Scale = 0;

				// reveal bonus 
				Tween(uiClip["counter_bg"], new { Scale = 1f }, EasingFuncs.SinEaseOut(30));
				Tween(limitField.DisplayObject, new { Alpha = 1f }, EasingFuncs.Linear(15), RepeatMode.None, 15);

				// show message
				AddCoroutine(ShowInSceneMessaging("BonusHealth"));

				yield return Coroutine.YieldForFrames(20);

				// bignum count down
				BossIntroTweenData healthObj = new BossIntroTweenData()
				{
					ShieldValue = 0,
					BonusValue = stage.BossBattleBonus
				};

				// The shield fills to the bonus but no further than shieldHealthMax, e.g. a bonus
				// of 14 gives a shield of 10 while 6 gives 6.
				float targetShieldHealth = Math.Min(shieldHealthMax, stage.BossBattleBonus);

				// Called on each tween step and at completion, copying the tweened values into the
				// counter and the live shieldHealth that Update draws.
				System.Action updateBonus = delegate ()
				{
					limitField.SetValue((int)healthObj.BonusValue);
					shieldHealth = healthObj.ShieldValue;
				};

				// The count-down lasts 20 + bonus * 10 frames, e.g. a bonus of 3 takes 50 frames.
				yield return Coroutine.YieldTween(Tween(healthObj, new { ShieldValue = targetShieldHealth, BonusValue = 0f }, EasingFuncs.Linear(20 + (stage.BossBattleBonus * 10)), RepeatMode.None, 0, null, updateBonus, updateBonus));

				// hud out
				AddCoroutine(HideInSceneMessaging());
				// The bonus counter shrinks and fades away, then the versus banner scales in 15
				// frames later with an overshoot.
				Tween(uiClip["counter_bg"], new { Scale = 0f }, EasingFuncs.SinEaseIn(15));
				Tween(limitField.DisplayObject, new { Alpha = 0f }, EasingFuncs.Linear(15));

				// avatar vs avatar
				yield return Coroutine.YieldTween(Tween(uiClip["vs"], new { Scale = 1f }, EasingFuncs.BackEaseOut(30), RepeatMode.None, 15));

				// unfreeze animations
				mangoMan.Playing = true;
				// Characters resume their idle animations once the bonus sequence is over.
				boss.Playing = true;
			}

			// show labels
			Tween(uiClip["mangoManLabel"], new { Alpha = 1f }, EasingFuncs.SinEaseOut(15));
			// Both character labels fade in whether or not there was a bonus.
			Tween(uiClip["enemyLabel"], new { Alpha = 1f }, EasingFuncs.SinEaseOut(15));

			// move game back on screen
			Tween(tileLayer, new { Y = tileLayer.Y + -Screen.Height }, EasingFuncs.SinEaseOut(15));

			// fight!
			yield return Coroutine.YieldForAnimation(fight, "Fight");

			// remove these elements from hud
			uiClip.RemoveChild(fight);
			// The fight clip, counter background and limit field are removed after the fight
			// animation, leaving the health bars as the boss round display.
			uiClip.RemoveChild(uiClip["counter_bg"]);
			uiClip.RemoveChild(limitField.DisplayObject);

			// The scene dimming applied after the boss drop is lifted before input is enabled.
			Tween(lightsOutSceneOverlay, new { Alpha = 0f }, EasingFuncs.SinEaseIn(15));

			EnterReadyState();
		}

		//
		// Messaging
		//

		private IEnumerator<IYield> ShowInSceneMessaging(string messageFrameLabel)
		{
			// The message clip is held in one field, so a later call replaces the reference and
			// HideInSceneMessaging then removes only the newest clip.
			inSceneMessageClip = graphicsEngine.LoadFromTemplate("InSceneMessaging") as AnimatedDisplayObject;
			inSceneMessageClip.GotoAndStop(messageFrameLabel);
			View.AddChild(inSceneMessageClip);

			inSceneMessageClip.X = graphicsEngine.Screen.Width * 0.5f;
			inSceneMessageClip.Y = 200;
			inSceneMessageClip.Alpha = 0;

			yield return Coroutine.YieldTween(Tween(inSceneMessageClip, new { Y = 185f, Alpha = 1f }, EasingFuncs.BackEaseOut(30)));
		}

		private IEnumerator<IYield> HideInSceneMessaging()
		{
			// The null check lets several callers hide the message without failing once it is
			// gone.
			if (inSceneMessageClip != null)
			{
				yield return Coroutine.YieldTween(Tween(inSceneMessageClip, new { Y = 170f, Alpha = 0f }, EasingFuncs.SinEaseIn(15)));

				inSceneMessageClip.RemoveFromParent();
				inSceneMessageClip = null;
			}
		}

		private IEnumerator<IYield> ShowInGameMessaging(string messageFrameLabel)
		{
			inGameMessageClip = graphicsEngine.LoadFromTemplate("InGameMessaging") as AnimatedDisplayObject;
			inGameMessageClip.GotoAndStop(messageFrameLabel);
			View.AddChild(inGameMessageClip);

			inGameMessageClip.X = graphicsEngine.Screen.Width * 0.5f;
			// In-game messages settle at 60% of the screen height, sliding up 30 units as they
			// fade in.
			float onY = graphicsEngine.Screen.Height * 0.6f;
			inGameMessageClip.Y = onY + 30;
			inGameMessageClip.Alpha = 0;

			yield return Coroutine.YieldTween(Tween(inGameMessageClip, new { Y = onY, Alpha = 1f }, EasingFuncs.BackEaseOut(30)));
		}

		private IEnumerator<IYield> HideInGameMessaging()
		{
			if (inGameMessageClip != null)
			{
				yield return Coroutine.YieldTween(Tween(inGameMessageClip, new { Y = inGameMessageClip.Y + 30f, Alpha = 0f }, EasingFuncs.SinEaseIn(15)));

				inGameMessageClip.RemoveFromParent();
				inGameMessageClip = null;
			}
		}

		//
		// Mechanics
		//

		private IEnumerator<IYield> ShowSpecialHint(string messageFrameLabel, bool touchToHide)
		{
			AddCoroutine(ShowInSceneMessaging(messageFrameLabel));
			// With touchToHide the hint stays until onHintTouchDown disables hintTouchArea;
			// callers wait for that by polling !hintTouchArea.Enabled. Otherwise it hides itself
			// after 3.5 seconds.
			if (touchToHide)
			{
				hintTouchArea.Enabled = true;
			}
			else
			{
				yield return Coroutine.YieldForSeconds(3.5f);

				AddCoroutine(HideInSceneMessaging());
			}
		}

		private IEnumerator<IYield> ShowCascadeFeedback()
		{
			// No feedback on a move's first pass, when cascadesInTurn is still 0.
			if (cascadesInTurn > 0)
			{
				var cascadeFeedback = graphicsEngine.LoadFromTemplate("InSceneMessaging") as AnimatedDisplayObject;

				// Cascade n shows label n - 1, e.g. the second cascade shows index 1; past the
				// nine prepared labels a random one is chosen.
				int index = Math.Max(0, cascadesInTurn - 1);
				if (index >= cascadeLabels.Count)
				{
					index = MilliMath.RandomInt(cascadeLabels.Count);
				}

				cascadeFeedback.GotoAndStop(cascadeLabels[index]);
				View.AddChild(cascadeFeedback);

				cascadeFeedback.X = graphicsEngine.Screen.Width * 0.5f;
				cascadeFeedback.Y = 200;
				cascadeFeedback.Alpha = 0;

				yield return Coroutine.YieldTween(Tween(cascadeFeedback, new { Y = 185f, Alpha = 1f }, EasingFuncs.SinEaseOut(15)));
				// Each feedback label rises in, holds for 30 frames and fades out, using its own
				// clip so several can overlap.
				yield return Coroutine.YieldForFrames(30);
				yield return Coroutine.YieldTween(Tween(cascadeFeedback, new { Y = 170f, Alpha = 0f }, EasingFuncs.SinEaseIn(15)));

				cascadeFeedback.RemoveFromParent();
			}
		}

		private void ResetCascadeCount()
		{
			// Called at the start of each user move, zeroing the cascade count and rebuilding the
			// label order.
			cascadesInTurn = 0;

			List<string> cascadePositiveGroupA = new List<string>(new string[] { "cascadeA1", "cascadeA2", "cascadeA3" });
			List<string> cascadeNegativeGroup = new List<string>(new string[] { "cascadeB1", "cascadeB2", "cascadeB3" });
			List<string> cascadePositiveGroupB = new List<string>(new string[] { "cascadeC1", "cascadeC2", "cascadeC3" });

			// Labels are shuffled only within each group, and the groups are joined in a fixed
			// order, so early cascades draw from the A group, middle ones from B and later ones
			// from C.
			cascadePositiveGroupA.Shuffle();
			cascadeNegativeGroup.Shuffle();
			cascadePositiveGroupB.Shuffle();

			cascadeLabels = new List<string>();
			cascadeLabels.AddRange(cascadePositiveGroupA);
			cascadeLabels.AddRange(cascadeNegativeGroup);
			cascadeLabels.AddRange(cascadePositiveGroupB);
		}

		//
		// Board Action Sequences
		//

		private Tile AddTile(int col, int row)
		{
			// Spawn priority is target tile, then enemy tile, then a base tile; each of the first
			// two needs its cap not reached and the pacing index passed.
			List<TileType> tileSet = levelRules.BaseTileSet;

			Tile tile;

			// Bump target tiles
			if ((levelRules.TargetTileType1 != TileType.None ||
				levelRules.TargetTileType2 != TileType.None) &&
				targetTiles.Count < levelRules.TargetTilesCap && tilesUsedCount >= nextTargetSpawnIndex)
			{
				// The next target may appear only after a random number of further tiles drawn
				// from RandomInt(1, TargetTilesSpawnRate), so target density follows the level's
				// spawn rate.
				nextTargetSpawnIndex = tilesUsedCount + MilliMath.RandomInt(1, levelRules.TargetTilesSpawnRate);

				tileSet = new List<TileType>();
				if (levelRules.TargetTileType1 != TileType.None)
				{
					tileSet.Add(levelRules.TargetTileType1);
				}
				if (levelRules.TargetTileType2 != TileType.None)
				{
					tileSet.Add(levelRules.TargetTileType2);
				}

				// target tiles using derived type list
				tile = CreateTile(tileSet);

				// With the Supernovas code some spawned target tiles start as a bomb or magnet
				// power-up, each chosen by a OneChanceIn(2) roll.
				if (unlockCodeForMessaging == UnlockCodes.Supernovas && MilliMath.OneChanceIn(2))
				{
					tile.State = MilliMath.OneChanceIn(2) ? TileState.BombPowerUp : TileState.MagnetPowerUp;
				}

				targetTiles.Add(tile);
			}
			else if (enemyTiles.Count < levelRules.EnemyTilesCap && tilesUsedCount >= nextEnemySpawnIndex)
			{
				// Bump enemy tiles if needed
				nextEnemySpawnIndex = tilesUsedCount + MilliMath.RandomInt(1, levelRules.EnemyTilesSpawnRate);

				// Enemy tiles use the level's enemy set and their own cap and pacing, spaced by
				// EnemyTilesSpawnRate.
				tile = CreateTile(levelRules.EnemyTileSet);
				enemyTiles.Add(tile);
			}
			else
			{
				tile = CreateTile(levelRules.BaseTileSet);

				// Apply mango man powerups
				if (currentMangoManAction != null && currentMangoManAction.Type == MangoManActionType.SpawnRogue && !currentMangoManAction.Began)
				{
					// define which direction tile will move in and place edges so it's always moving onto the board
					tile.State = TileState.RoguePowerUp;
					// Columns 4 and 5 start with direction 1 and columns 0 to 3 with -1;
					// MoveRogues reverses direction when a rogue reaches the edge it is heading
					// for.
					tile.RogueDirection = col > 3 ? 1 : -1;

					// Marking the action as begun stops later spawns from creating more rogues for
					// the same action and lets UpdateMangoManAction count its turns.
					currentMangoManAction.Began = true;

					rogueTiles.Add(tile);

					// special instructions for first encounter
					if (!AppSettings.SeenRogueFruitHint)
					{
						flagShowRogueFruitHint = true;
					}
				}
			}

			// pick fruit image and apply lights out setting
			tile.UpdateViewToState(isLightOn);

			// Coordinates are set here for the caller's target cell; DropTiles reassigns them from
			// list positions after a refill.
			tile.Coordinates = new Point(col, row);
			Add(tile);

			return tile;
		}

		private Tile CreateTile(List<TileType> tileSet)
		{
			// Each call picks uniformly from the given set, so a repeated type in the list raises
			// its weight.
			return CreateTile(tileSet[MilliMath.RandomInt(0, tileSet.Count)]);
		}

		private Tile CreateTile(TileType type)
		{
			return new Tile(type);
		}

		private Tile GetTileAtCoordinates(Point coordinates)
		{
			// Anything outside the grid returns null, which MoveTile treats as a swipe off the
			// board edge.
			if (coordinates.X < 0 || coordinates.X > COLUMNS - 1)
			{
				return null;
			}

			if (coordinates.Y < 0 || coordinates.Y > ROWS - 1)
			{
				return null;
			}

			return tiles[coordinates.X][coordinates.Y];
		}

		private PointF TileCoordinatesToPosition(Point coordinates)
		{
			return TileCoordinatesToPosition(coordinates.X, coordinates.Y);
		}

		private PointF TileCoordinatesToPosition(int x, int y)
		{
			// Cell (2, 3) maps to (108, 162) within tileLayer, using a 54-unit step.
			return new PointF(x * ( TILE_SIZE + PADDING ), y * ( TILE_SIZE + PADDING ));
		}

		/// <summary>
		/// explicitly test if tile neighbours should squish
		/// accounts for chained bombing and recusion oddments in line with rules
		/// </summary>
		private bool IsNeighbourMatched(int x, int y)
		{
			// lhs
			if (x > 0)
			{
				// Used while categorising tiles in PlayMatchSequence so an unmatched tile beside a
				// matched one plays a reaction.
				if (tiles[x - 1][y].State == TileState.Matched)
				{
					return true;
				}
			}

			// rhs
			if (x < COLUMNS - 1)
			{
				if (tiles[x + 1][y].State == TileState.Matched)
				{
					return true;
				}
			}

			// top
			if (y > 0)
			{
				if (tiles[x][y - 1].State == TileState.Matched)
				{
					return true;
				}
			}

			// bottom
			if (y < ROWS - 1)
			{
				if (tiles[x][y + 1].State == TileState.Matched)
				{
					return true;
				}
			}

			// no match found
			return false;
		}

		private void ClearMatches()
		{
			// Repeats until a MatchTester finds nothing, because replacement tiles can form new
			// matches; the number of passes is logged.
			bool cascaded = false;
			int cascadeRecursed = 0;
			while (!cascaded)
			{
				MatchTester tester = new MatchTester(tiles, false, true);
				if (tester.MatchesFound)
				{
					for (int i = 0; i < COLUMNS; i++)
					{
						for (int j = 0; j < ROWS; j++)
						{
							Tile tile = tiles[i][j];
							if (tile.State == TileState.Matched)
							{
								// Each matched tile is detached from the view, the node tree and
								// the category lists before its replacement takes its grid cell.
								tile.View.RemoveFromParent();
								Remove(tile);
								RemoveTileFromCategoryList(tile);

								Tile newTile = AddTile(i, j);
								tiles[i][j] = newTile;
								newTile.View.Position = TileCoordinatesToPosition(new Point(i, j));
								// Replacements go in at index 0 so they draw beneath the other
								// tile views.
								tileLayer.InsertChildAt(newTile.View, 0);
							}
						}
					}

					cascadeRecursed++;
				}
				else
				{
					cascaded = true;
				}
			}

			Logger.Debug("GameScene", "start matches cleared. recursions: {0}", cascadeRecursed.ToString());
		}

		private IEnumerator<IYield> CheckMovesPossible(bool showNoMovesMessage)
		{
			// test board is populated with matches
			moveTester = new MoveTester(tiles);

			// if not, shuffle the tiles until a move is possible
			if (!moveTester.IsMovePossible)
			{
				// Reached when MoveTester reports no available move.
				Logger.Debug("GameScene", " NO MOVES AVAILABLE! ");


				// if we're in the tutorial, don't
				if (isCascadeEnabled)
				{
					List<Tile> allTiles = new List<Tile>(ROWS * COLUMNS);
					bool isMovePossible = false;
					int recursions = 0;

					// Begin passes false, so the opening board reshuffles silently; after a move
					// the tiles shrink away under a no-moves message before reshuffling.
					if (showNoMovesMessage)
					{
						// message
						AddCoroutine(ShowInGameMessaging("NoMoves"));

						// animate out
						foreach (DisplayObject tile in tileLayer.Children)
						{
							Tween(tile, new { Scale = 0.0f }, EasingFuncs.BackEaseIn(15));
						}

						yield return Coroutine.YieldForFrames(75);
					}

					// Each pass pours every tile into allTiles, shuffles it and deals it back
					// column by column, emptying allTiles again; the loop repeats until a move
					// exists.
					while (!isMovePossible)
					{
						foreach (List<Tile> tileList in tiles)
						{
							allTiles.AddRange(tileList);
						}

						allTiles.Shuffle();

						for (int i = 0; i < COLUMNS; i++)
						{
							for (int j = 0; j < ROWS; j++)
							{
								Tile move = allTiles[0];
								move.Coordinates = new Point(i, j);
								// Views are placed directly, without tweening, since the tiles are
								// hidden or not yet shown when this runs.
								move.View.Position = TileCoordinatesToPosition(i, j);
								tiles[i][j] = move;
								allTiles.RemoveAt(0);
							}
						}

						recursions++;

						// don't forget to remove any emerging matches
						ClearMatches();

						moveTester = new MoveTester(tiles);
						isMovePossible = moveTester.IsMovePossible;
					}

					// reset prompts
					if (showNoMovesMessage)
					{
						// message
						AddCoroutine(HideInGameMessaging());

						// After the shuffle the message hides and every tile view pops back in
						// from zero scale.
						yield return Coroutine.YieldForFrames(15);

						// animate in
						foreach (DisplayObject tile in tileLayer.Children)
						{
							tile.Scale = 0;
							Tween(tile, new { Scale = 1.0f }, EasingFuncs.BackEaseOut(15));
						}

						yield return Coroutine.YieldForFrames(15);
					}

					Logger.Debug("GameScene", "move available.  times shuffled: {0}", recursions.ToString());

					// now check conditions for next move
					AddCoroutine(CheckMovesPossible(false));
				}
			}
		}

		//
		// User Move Actions
		//

		private IEnumerator<IYield> ShowMoveHint()
		{
			// run out animation and simulate a no matches scenario, if true then animate tile and
			// skip completion
			Tile hintTile = moveTester.GetAMoveableTile();
			// The hinted tile grows to 1.3 and tilts, rocks back and forth for 45 frames, then
			// settles back to normal scale and rotation.
			yield return Coroutine.YieldTween(Tween(hintTile.View, new { Scale = 1.3f, Rotation = -0.2617993877991494 }, EasingFuncs.SinEaseOut(30)));

			var hintRockingTween = Tween(hintTile.View, new { Rotation = 0.2617993877991494 }, EasingFuncs.SinEaseInOut(15), RepeatMode.RockAndReturn);
			yield return Coroutine.YieldForFrames(45);
			TweenManager.CancelTween(hintRockingTween);

			yield return Coroutine.YieldTween(Tween(hintTile.View, new { Scale = 1.0f, Rotation = 0f }, EasingFuncs.SinEaseIn(30)));

			// reset timer; before tap animations kick in of course
			moveIdleTick = 0;
		}

		private void MoveTile(Tile tile, Point direction, bool isUserMove = true, bool findMatchesAfterMove = true, bool revertNonMatches = true)
		{
			// get details required for current move
			Point origin = tile.Coordinates;
			// The destination is the origin plus a unit direction, e.g. (2, 3) with (1, 0) gives
			// (3, 3).
			Point destination = new Point(origin.X + direction.X, origin.Y + direction.Y);

			Tile neighbour = GetTileAtCoordinates(destination);

			// A user move starts a fresh cascade count, drops the drag and blocks input; input
			// returns through EnterReadyState once the move and any mango man action have
			// finished.
			if (isUserMove)
			{
				ResetCascadeCount();

				draggedTile = null;
				touchArea.Enabled = false;
			}

			// Moved off edge of board
			if (neighbour == null)
			{
				// adjust display position
				if (isUserMove)
				{
					// A swipe off the board edge snaps the tile back and completes the move
					// without spending a move.
					PointF targetPosition = TileCoordinatesToPosition(origin);
					Tween(tile.View, new { X = targetPosition.X, Y = targetPosition.Y, Scale = 1f, Rotation = 0f }, EasingFuncs.SinEaseInOut(10), RepeatMode.None, 0, null, null, delegate ()
					{
						AddCoroutine(OnMoveCompleted());
					}, true);
				}
			}
			else
			{
				// switch back to on
				if (!isLightOn)
				{
					// During lights out the two swapped tiles are shown lit while they move.
					tile.UpdateViewToState(true);
					neighbour.UpdateViewToState(true);
				}

				// update tile references
				neighbour.Coordinates = origin;

				PointF neighbourPosition = TileCoordinatesToPosition(origin);

				// The grid is swapped before the tweens so the match test in the callback sees the
				// new layout.
				tiles[origin.X][origin.Y] = neighbour;

				tile.Coordinates = destination;

				PointF tilePosition = TileCoordinatesToPosition(destination);

				tiles[destination.X][destination.Y] = tile;

				//swap positions
				Tween(neighbour.View, new { X = neighbourPosition.X, Y = neighbourPosition.Y, Scale = 1f, Rotation = 0f }, EasingFuncs.SinEaseInOut(10), RepeatMode.None, 0, null, null, null, true);

				// Only the moved tile's tween carries the completion callback; the neighbour's
				// tween runs the same 10 frames.
				Tween(tile.View, new { X = tilePosition.X, Y = tilePosition.Y, Scale = 1f, Rotation = 0f }, EasingFuncs.SinEaseInOut(10), RepeatMode.None, 0, null, null, delegate ()
				{
					if (findMatchesAfterMove)
					{
						// The match test is told which tile was moved and whether the move came
						// from the player.
						MatchTester newState = new MatchTester(tiles, true, isUserMove, tile);

						if (newState.MatchesFound)
						{
							// When a player's match happens with rogues on the board, MoveRogues
							// runs first; if any rogue moved, this callback returns and the match
							// is re-tested by the MoveTile call for the rogue at the end of the
							// list.
							if (isUserMove && rogueTiles.Count > 0)
							{
								if (MoveRogues())
								{
									PlaySFX(SFX_PREFIX_GAME + "RougeFruit\uFEFF_2", 1.0f, 0f);
									return;
								}
							}

							if (!isLightOn)
							{
								// fix temp problem affecting special tile animations
								neighbour.UpdateViewToState(false);
							}

							// random anvil drop logic
							DropAnvils();

							AddCoroutine(PlayMatchSequence(newState.HasTriggeredPowerUps));

							// A move is spent only on a swap that made a match; failed swaps and
							// edge swipes cost nothing.
							if (!isGameOver && levelRules.LimitType == LimitType.Moves)
							{
								health--;
							}
						}
						else
						{
							// if so, lets revert, and resume UI
							tile.UpdateViewToState(isLightOn);
							neighbour.UpdateViewToState(isLightOn);

							// Rogue steps pass revertNonMatches as false so a rogue keeps its new
							// cell even without a match.
							if (revertNonMatches)
							{
								// swap back positions and validate lights out state
								neighbour.Coordinates = destination;

								// The grid swap is undone first, then both views tween back to
								// their original cells.
								tiles[destination.X][destination.Y] = neighbour;

								tile.Coordinates = origin;

								tiles[origin.X][origin.Y] = tile;

								// play the sound that suits feeling of "error"
								PlaySFX(SFX_PREFIX_GAME + "SwipeError", 1.0f, 0f);

								Tween(neighbour.View, new { X = tilePosition.X, Y = tilePosition.Y }, EasingFuncs.SinEaseInOut(10));

								Tween(tile.View, new { X = neighbourPosition.X, Y = neighbourPosition.Y }, EasingFuncs.SinEaseInOut(10), RepeatMode.None, 0, null, null, delegate ()
								{
									if (!isLightOn)
									{
										// fix temp problem affecting special tile animations
										tile.UpdateViewToState(false);
										neighbour.UpdateViewToState(false);
									}

									AddCoroutine(OnMoveCompleted());
								});
							}
							else
							{
								// A non-reverting move with no match still completes, so the move
								// flow always reaches OnMoveCompleted.
								AddCoroutine(OnMoveCompleted());
							}
						}
					}
				}, true);
			}
		}

		private IEnumerator<IYield> PlayMatchSequence(bool wasPowerUpTriggered)
		{
			// Matched tiles go to toRemove, anvil victims to toSquish, and freshly made power-ups
			// to newPowerUps; each list drives a later step.
			List<Tile> toSquish = new List<Tile>();
			List<Tile> toRemove = new List<Tile>();
			List<Tile> newPowerUps = new List<Tile>();

			// track type count for effect
			int baseTilePoints = 0;
			int targetTile1Points = 0;
			int targetTile2Points = 0;
			int enemyTilesPoints = 0;

			// categorise affected tiles by type
			for (int i = 0; i < COLUMNS; i++)
			{
				for (int j = 0; j < ROWS; j++)
				{
					string status = string.Empty;
					Tile tile = tiles[i][j];

					// A tile of type None is always treated as matched and cleared.
					if (tile.Type == TileType.None)
					{
						status = "match";
					}
					else
					{
						switch (tile.State)
						{
							case TileState.Matched:
								status = "match";
								break;
							case TileState.SquishedByAnvil:
								status = "squash";
								break;
							case TileState.NewColumnPowerUp:
							case TileState.NewRowPowerUp:
							case TileState.NewCrossPowerUp:
							case TileState.NewXCrossPowerUp:
							case TileState.NewBombPowerUp:
								status = "powerup";
								break;
							case TileState.NewMagnetPowerUp:
								status = "powerup";
								// A rogue that becomes a magnet power-up stops roaming because it
								// leaves rogueTiles.
								rogueTiles.Remove(tile);
								break;
							case TileState.RoguePowerUpMoving:
								// reset state to account for the power up resetting animation bug
								tile.State = TileState.RoguePowerUp;
								break;
						}
					}

					// group feedback by effect type
					switch (status)
					{
						case "match":

							tile.UpdateViewToState(true);
							toRemove.Add(tile);

							// track scoring type
							if (levelRules.IsTileTargetType1(tile.Type))
							{
								targetTile1Points++;
							}
							else if (levelRules.IsTileTargetType2(tile.Type))
							{
								targetTile2Points++;
							}
							else if (levelRules.IsTileFromEnemySet(tile.Type))
							{
								enemyTilesPoints++;
							}
							else
							{
								baseTilePoints++;
							}

							break;

						case "powerup":

							newPowerUps.Add(tile);
							tile.UpdateViewToState(true);

							break;

						case "squash":

							toSquish.Add(tile);
							// Re-adding the view raises it above the other tiles while the anvil
							// lands on it.
							tileLayer.AddChild(tile.View);

							break;

						default:
							// test against state in realtime
							if (IsNeighbourMatched(i, j))
							{
								tile.ShowMatchReaction(isLightOn);
							}
							break;
					}
				}
			}

			// update mango position, which is just a toggle for win condition
			int playerTurnPoints = targetTile1Points + targetTile2Points;
			if (levelRules.ScoringMode == ScoringMode.AnyTiles)
			{
				playerTurnPoints += baseTilePoints;
			}

			if (isBossRound)
			{
				// Enemy matches take precedence: the boss attacks now and the mango man shows the
				// hurt later; otherwise any player points make the mango man attack and the boss
				// shows the hurt later.
				if (enemyTilesPoints > 0)
				{
					PlayBossAnimation("Attack");
					PlaySFX(SFX_PREFIX_BOSS + stage.BossID + "_Hit", 1.0f, 0f);
				}
				else if (playerTurnPoints > 0)
				{
					PlayMangoManAnimation("mangoBattleAttack", "mangoBattleIdle");
					PlaySFX(SFX_PREFIX_GAME + "Punching_opt1", 1.0f, 0f);
				}
			}
			else
			{
				// fruit throw
				string side;
				// The rummage pose cycles through sides by cascade, e.g. a move's first pass (0)
				// starts at A, the next goes A to B, then B to C and C to A, and the fifth pass
				// restarts.
				switch (cascadesInTurn % 4)
				{
					case 3:
						PlayMangoManAnimation("mangoRummageCToA", "mangoRummageLoopA");
						side = "A";
						break;
					case 2:
						PlayMangoManAnimation("mangoRummageBToC", "mangoRummageLoopC");
						side = "C";
						break;
					case 1:
						PlayMangoManAnimation("mangoRummageAToB", "mangoRummageLoopB");
						side = "B";
						break;
					default:
						PlayMangoManAnimation("mangoRummageStart", "mangoRummageLoopA");
						side = "A";
						break;
				}

				PlaySFX(SFX_PREFIX_GAME + "MM_CrateSearching_1", 0.3f, 0f);

				if (throwingFruitNode != null)
				{
					// The number of fruit thrown equals the number of matched tiles.
					throwingFruitNode.ThrowFruit(side, toRemove.Count);
				}
			}

			// pull timer backgrounds in to hide tiles behind them
			if (isBossRound)
			{
				Tween(autoAttackTimer, new { Scale = 0f, Alpha = 0f }, EasingFuncs.BackEaseIn(15));
			}

			if (toRemove.Count > 0)
			{
				// Waits 34 frames for the character animation only when tiles were matched.
				yield return Coroutine.YieldForFrames(34);
			}

			// progress score counters by type. if affecting enemy and mango, play combo, else crack segue for empty period
			if (enemyTilesPoints > 0)
			{
				PlaySFX(SFX_PREFIX_GAME + "3SkullTiles_2", 1.0f, 0f);
			}
			else if (newPowerUps.Count > 0)
			{
				PlaySFX(SFX_PREFIX_GAME + "4Combo_opt1", 1.0f, 0f);
			}
			else if (wasPowerUpTriggered)
			{
				PlaySFX(SFX_PREFIX_GAME + "SpecialFruits_opt6", 1.0f, 0f);
			}
			else 
			{
				string fruitLetter = "A";
				// Plain combos raise their sound letter with each cascade, A to E, wrapping every
				// five.
				switch (cascadesInTurn % 5)
				{
					case 4:
						fruitLetter = "E";
						break;
					case 3:
						fruitLetter = "D";
						break;
					case 2:
						fruitLetter = "C";
						break;
					case 1:
						fruitLetter = "B";
						break;
				}
					
				PlaySFX(SFX_PREFIX_GAME + "3Combo_3" + fruitLetter, 1.0f, 0f);
			}

			AddCoroutine(ShowCascadeFeedback());

			for (int i = 0; i < toRemove.Count; i++)
			{
				Tile tileToRemove = toRemove[i];
				
				// Removed tiles move to the background layer so their dispose animation plays
				// beneath the live tiles.
				tileBackgroundLayer.AddChild(tileToRemove.View);

				tileToRemove.State = TileState.MatchedDispose;
				tileToRemove.UpdateViewToState(true);
			}

			// squish matched tiles below anvil and sink fall
			int tweenDuration = SecondsToFrames(TILE_TWEEN_OUT_DURATION);

			// prepare anvil sequence
			foreach (Tile anvilTile in anvilTiles)
			{
				// Anvils armed by DropAnvils fall one row; an anvil already in the bottom row
				// falls off the screen and is disposed, while the others bounce down to the row
				// below.
				if (anvilTile.State == TileState.AnvilDrop)
				{
					anvilTile.State = TileState.Default;

					if (anvilTile.Coordinates.Y == 6)
					{
						toRemove.Add(anvilTile);
						Tween(anvilTile.View, new { Y = Screen.Height }, EasingFuncs.SinEaseIn(tweenDuration), RepeatMode.None, 0, null, null, delegate ()
						{
							anvilTile.Dispose();
						});
					}
					else
					{
						PointF targetPosition = TileCoordinatesToPosition(anvilTile.Coordinates.X, anvilTile.Coordinates.Y + 1);
						Tween(anvilTile.View, new { Y = targetPosition.Y }, EasingFuncs.BounceEaseOut(tweenDuration));
					}
				}
			}

			if (toSquish.Count > 0)
			{
				PlaySFX(SFX_PREFIX_GAME + "MM_AnvilSplat_opt1", 1.0f, 0f);

				// Waits half the anvil fall for the impact before the squashed tiles are cleared.
				yield return Coroutine.YieldForFrames(tweenDuration / 2);
			}

			for (int i = 0; i < toSquish.Count; i++)
			{
				Tile tileToRemove = toSquish[i];
				toRemove.Add(tileToRemove);

				tileToRemove.UpdateViewToState(true);
			}

			// cascade new stage from top, into vacated indexes
			foreach (Tile tile in toRemove)
			{
				RemoveTileFromCategoryList(tile);
				// Clearing a cell to null marks it for the refill below; the category lists are
				// updated first so caps count correctly during the refill.
				tiles[tile.Coordinates.X][tile.Coordinates.Y] = null;
			}

			// if there's a tile at -1 from a bomb, assign it a new coordinate
			foreach (Tile tile in anvilTiles)
			{
				if (tile.Coordinates.Y == -1)
				{
					tile.Coordinates = new Point(tile.Coordinates.X, 0);
					tiles[tile.Coordinates.X][tile.Coordinates.Y] = tile;
				}
			}

			List<Tile> newTiles = new List<Tile>();
			// Scanning each column top to bottom, a null is removed and a new tile inserted at
			// index 0, shifting everything above it down a row; e.g. nulls at rows 2 and 5 leave
			// two new tiles at rows 0 and 1.
			for (int i = 0; i < COLUMNS; i++)
			{
				for (int j = 0; j < ROWS; j++)
				{
					if (tiles[i][j] == null)
					{
						tiles[i].RemoveAt(j);

						Tile newTile;
						// stop cascade from endless looping
						if (isCascadeEnabled)
						{
							// New tiles come through AddTile so spawn pacing and hazards apply to
							// refills too.
							newTile = AddTile(i, j);
						}
						else
						{
							newTile = new Tile(TileType.None);
							newTile.Coordinates = new Point(i, j);
						}

						tiles[i].Insert(0, newTile);

						newTiles.Add(newTile);
						tileLayer.AddChild(newTile.View);

						// Each refilled cell advances the spawn clock shared with target, enemy
						// and mango man pacing.
						tilesUsedCount++;
					}
				}
			}

			// covert to power up displays
			foreach (Tile tile in newPowerUps)
			{
				// Power-ups made this pass switch from their New state to the active state only
				// after the refill, so they cannot trigger in the same pass that created them.
				switch (tile.State)
				{
					case TileState.NewBombPowerUp:
						tile.State = TileState.BombPowerUp;
						break;
					case TileState.NewMagnetPowerUp:
						tile.State = TileState.MagnetPowerUp;
						break;
					case TileState.NewColumnPowerUp:
						tile.State = TileState.ColumnPowerUp;
						break;
					case TileState.NewRowPowerUp:
						tile.State = TileState.RowPowerUp;
						break;
					case TileState.NewCrossPowerUp:
						tile.State = TileState.CrossPowerUp;
						break;
					case TileState.NewXCrossPowerUp:
						tile.State = TileState.XCrossPowerUp;
						break;
				}

				tile.UpdateViewToState(isLightOn);
			}

			// increment counter trackers
			savedBaseType += baseTilePoints;
			savedTargetType1 += targetTile1Points;
			savedTargetType2 += targetTile2Points;

			if (isBossRound)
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

			// test win condition
			switch (levelRules.ScoringMode)
			{
				case ScoringMode.AnyTiles:
					// AnyTiles wins once all saved fruit reaches the target; TargetTiles needs
					// each set target type to reach TargetValue, and an unset type needs 0.
					isTargetReached = savedBaseType + savedTargetType1 + savedTargetType2 >= levelRules.TargetValue;
					break;
				case ScoringMode.TargetTiles:
					int target1 = levelRules.TargetTileType1 == TileType.None ? 0 : levelRules.TargetValue;
					int target2 = levelRules.TargetTileType2 == TileType.None ? 0 : levelRules.TargetValue;
					isTargetReached = savedTargetType1 >= target1 && savedTargetType2 >= target2;
					break;
			}

			// damage health over nme points
			if (levelRules.LimitType == LimitType.Health)
			{
				// In a Health round every matched enemy tile deals one point of damage, shield
				// first.
				DamageMangoMan(enemyTilesPoints);
			}

			AddCoroutine(DropTiles(newTiles));
		}

		private void RemoveTileFromCategoryList(Tile tile)
		{
			// clean updated tiles for tracking state
			if (targetTiles.Contains(tile))
			{
				targetTiles.Remove(tile);
			}
			else if (enemyTiles.Contains(tile))
			{
				enemyTiles.Remove(tile);
			}
			else if (anvilTiles.Contains(tile))
			{
				anvilTiles.Remove(tile);
			}

			if (rogueTiles.Contains(tile))
			{
				rogueTiles.Remove(tile);
			}
		}

		private IEnumerator<IYield> DropTiles(List<Tile> newTiles)
		{
			// Counts this pass as a cascade, so the next PlayMatchSequence of the same move sees a
			// higher count.
			cascadesInTurn++;

			int tileDropDuration = SecondsToFrames(TILE_DROP_DURATION);
			int tileDropDelay = SecondsToFrames(TILE_DROP_DELAY);

			int newTileDropDuration = SecondsToFrames(NEW_TILE_DROP_DURATION);
			int newTileDropDelay = SecondsToFrames(NEW_TILE_DROP_DELAY);

			List<string> dropSounds = new List<string>(new string[]{"BOOST_FTF_SFX_Game_TileDrop_opt2A_JuiceyFruit",
				"BOOST_FTF_SFX_Game_TileDrop_opt2B_JuiceyFruit",
				"BOOST_FTF_SFX_Game_TileDrop_opt2C_JuiceyFruit",
				"BOOST_FTF_SFX_Game_TileDrop_opt2D_JuiceyFruit",
				"BOOST_FTF_SFX_Game_TileDrop_opt2E_JuiceyFruit",
				"BOOST_FTF_SFX_Game_TileDrop_opt2F_JuiceyFruit"});

			// One drop sound is picked at random for the whole pass.
			PlaySFX(dropSounds[MilliMath.RandomInt(dropSounds.Count)], 1.0f, 0f);

			for (int i = 0; i < COLUMNS; i++)
			{
				for (int j = 0; j < ROWS; j++)
				{
					if (tiles[i][j] != null)
					{
						// Coordinates are rewritten from the list position, repairing every tile
						// shifted by the refill.
						Tile tile = tiles[i][j];

						// update index
						tile.Coordinates = new Point(i, j);

						// take tile to new Y
						PointF targetPosition = TileCoordinatesToPosition(tile.Coordinates);

						int delay = tileDropDelay;
						int duration = tileDropDuration;

						// assign new tiles a different position and starting Y
						if (newTiles.Contains(tile))
						{
							// New tiles start 756 units above their cell and use the slower,
							// delayed new-tile drop.
							tile.View.Position = targetPosition;
							tile.View.Y -= 756;

							delay = newTileDropDelay;
							duration = newTileDropDuration;
						}

						// Tiles already in place are not tweened.
						if (tile.View.Y != targetPosition.Y)
						{
							Tween(tile.View, new { Y = targetPosition.Y }, EasingFuncs.SinEaseIn(duration), RepeatMode.None, delay);
						}
					}
				}
			}

			// wait for rows to drop
			yield return Coroutine.YieldForFrames(newTileDropDuration + newTileDropDelay + 1);

			// pull mango/boss back to idle
			if (!isBossRound)
			{
				// In a normal round the mango man goes back to idle after each drop; in a boss
				// round his animations return to idle on their own.
				PlayMangoManAnimation("mangoStillIdle");
			}


			// check for recursive matches that may have resulted from fallthrough
			MatchTester matchTester = new MatchTester(tiles, true);
			// Falling tiles that form matches start another match sequence without input
			// returning; otherwise the hint and attack timers reset and the move completes.
			if (matchTester.MatchesFound)
			{
				AddCoroutine(PlayMatchSequence(matchTester.HasTriggeredPowerUps));
			}
			else
			{
				// reset idle timer for hints
				moveIdleTick = 0;

				// reset attack timer count down if not triggered
				attackTimerTick = 0;

				AddCoroutine(OnMoveCompleted());
			}
		}

		private IEnumerator<IYield> OnMoveCompleted()
		{
			// When the round is over nothing else runs, so input stays off for the end screens.
			if (!TestIsRoundFinished())
			{
				// test next move selection after each cascade action; input waits for any reshuffle
				yield return AddCoroutine(CheckMovesPossible(true));

				// hints regarding first rogue encounter
				if (flagShowRogueFruitHint)
				{
					if (rogueTiles.Count > 0)
					{
						touchArea.Enabled = false;
						AddCoroutine(ShowSpecialHint("HintRogueFruit", true));

						AppSettings.SeenRogueFruitHint = true;

						// Waits until the rogue hint is tapped away before the mango man action
						// step and the return of input.
						yield return Coroutine.YieldCondition(delegate ()
						{
							return !hintTouchArea.Enabled;
						});
					}

					flagShowRogueFruitHint = false;
				}

				// add to queue
				AddCoroutine(UpdateMangoManAction());
			}
		}

		private bool TestIsRoundFinished()
		{
			// Success is tested before failure, so reaching the target with the last move or
			// second still wins.
			if (isTargetReached)
			{
				EndMangoManLightsOut();
				OnGameSuccess();
				touchArea.Enabled = false;

				return true;
			}
			else if (!isGameOver && health <= 0)
			{
				// guard for multiple triggers to game over
				isGameOver = true;

				// Any lights out is ended before the end sequence so the board is lit for the
				// outro.
				EndMangoManLightsOut();
				OnGameFail();
				touchArea.Enabled = false;

				return true;
			}

			return false;
		}

		private void EnterReadyState()
		{
			// Re-enables board input; in a boss round the attack timer pops back in as well.
			touchArea.Enabled = true;
			if (isBossRound)
			{
				Tween(autoAttackTimer, new { Scale = 1f, Alpha = 1f }, EasingFuncs.BackEaseOut(15));
			}
		}

		//
		// Sub Routines
		//

		private void OnGameSuccess()
		{
			Logger.Debug("GameScene", "--- Target reached");

			// Every tile view shrinks away before the win animation.
			foreach (DisplayObject tile in tileLayer)
			{
				Tween(tile, new { Scale = 0f }, EasingFuncs.BackEaseIn(30));
			}

			// application success sound
			App.PlayIncidentalMusic("BOOST_FTF_MUS_Success", isBossRound);

			// The win vocal and character sequence start 15 frames after the success music.
			Dispatch.InFrames(15, delegate ()
			{
				// character vocal
				PlaySFX(SFX_PREFIX_GAME + "WinVocal_opt7", 1.0f, 0f);

				if (isBossRound)
				{
					// A boss win adds its rescued fruit to the stage total; a round-one win
					// replaces the total and stores the remaining limit as the boss battle bonus.
					stage.FruitRescued += GetTotalRescued();

					mangoMan.GotoAndPlay("mangoPartTwoWin", 0, delegate (AnimatedDisplayObject obj1)
					{
						mangoMan.GotoAndPlay("mangoPartTwoWinLoop", 0, delegate (AnimatedDisplayObject obj2)
						{
							App.SetScene(new GameSummaryScene(true, isBossRound));
						});
					});

					boss.GotoAndPlay("Defeat", 0);
				}
				else
				{
					// pass starting limit for next battles
					stage.FruitRescued = GetTotalRescued();
					// GetBonusValue gives moves left, or whole seconds left for a time round;
					// BossBattleIntro later turns it into shield.
					stage.BossBattleBonus = GetBonusValue();

					AddCoroutine(ShowInGameMessaging("Complete"));

					mangoMan.GotoAndPlay("mangoPartOneWin", 0, delegate (AnimatedDisplayObject obj1)
					{
						mangoMan.GotoAndPlay("mangoPartOneWinLoop", 0, delegate (AnimatedDisplayObject obj2)
						{
							AddCoroutine(HideInGameMessaging());

							Dispatch.InFrames(1, delegate ()
							{
								// The boss intro is added as a child node of this scene one frame
								// after the win loop ends, rather than replacing the scene.
								BossIntroScene bossIntro = new BossIntroScene();
								Add(bossIntro);
								View.AddChild(bossIntro.View);

								bossIntro.Begin();
							});
						});
					});
				}
			});

			// Analytics
			Analytics.Instance.TrackEvent(GetTrackingTag("end_game_success_"), GetEndGameTrackingStats());
		}

		private void OnGameFail()
		{
			Logger.Debug("GameScene", "--- Game over");

			// application fail sound
			App.PlayIncidentalMusic("BOOST_FTF_MUS_Fail", true);

			// A boss loss plays the boss victory animation and then moves to the boss fail scene;
			// a round-one loss flashes the scene and moves to the summary screen.
			if (isBossRound)
			{
				mangoMan.GotoAndPlay("mangoBattleHurt", 0);
				boss.GotoAndPlay("Victory", 0, delegate (AnimatedDisplayObject obj)
				{
					App.SetScene(new BossFailScene());
				});

				PlaySFX(SFX_PREFIX_BOSS + stage.BossID + "_Win_WithVocal", 1.0f, 0f);
			}
			else
			{
				// low particle count cheat
				sceneMask.Alpha = 0.6f;
				// The scene mask flashes with additive blending, fading back and forth until the
				// tweens are cancelled.
				sceneMask.BlendMode = BlendMode.Add;

				Tween(sceneMask, new { Alpha = 0 }, EasingFuncs.SinEaseIn(40), RepeatMode.PingPong);

				mangoMan.GotoAndPlay("mangoPartOneFail", 0, delegate (AnimatedDisplayObject obj1)
				{
					Dispatch.InFrames(60, delegate ()
					{
						// All tweens are cancelled before the scene change, which also stops the
						// repeating flash.
						TweenManager.CancelAll();
						App.SetScene(new GameSummaryScene(false, isBossRound));
					});
				});

				PlaySFX(SFX_PREFIX_GAME + "MM_FailAlarm_opt1_WithVoice", 1.0f, 0f);
			}

			// Analytics
			Analytics.Instance.TrackEvent(GetTrackingTag("end_game_fail_"), GetEndGameTrackingStats());
		}

		//
		// Chance Events
		//

		private IEnumerator<IYield> UpdateMangoManAction()
		{
			// Three cases: no action, so maybe start one; an action that has begun, so count a
			// turn and end it after its duration; or an action not yet begun, which is left alone.
			if (currentMangoManAction == null)
			{
				// A spawn rate of 0 turns mango man actions off; otherwise one may start after
				// enough tiles have spawned since the last.
				if (levelRules.MangoManActionSpawnRate > 0 && tilesUsedCount >= nextMangoManSpawnIndex)
				{
					switch (levelRules.GetMangoManAction())
					{
						case MangoManActionType.LightsOut:

							// set this up first to flag that the stamp of fear has hit
							currentMangoManAction = new MangoManAction()
							{
								Type = MangoManActionType.LightsOut,
								TurnsDuration = 1
							};

							// The action is assigned before the coroutine so isLightOn is already
							// false while the cord-pull animation plays.
							AddCoroutine(StartMangoManLightsOut());

							break;

						case MangoManActionType.SpawnAnvil:

							// only track the action while fewer than two anvils are on the board
							if (anvilTiles.Count < 2)
							{
								currentMangoManAction = new MangoManAction()
								{
									Type = MangoManActionType.SpawnAnvil,
									TurnsDuration = 4
								};
							}

							// An anvil drops even when two are already on the board; in that case
							// no action is tracked, so no turns are counted for it.
							AddCoroutine(AddAnvil());

							break;

						case MangoManActionType.SpawnRogue:

							// for now we'll restrict it to one tile at a time,
							if (rogueTiles.Count == 0)
							{
								currentMangoManAction = new MangoManAction()
								{
									Type = MangoManActionType.SpawnRogue,
									TurnsDuration = 3
								};
							}

							break;
					}

					if (currentMangoManAction != null)
					{
						// The next action waits a fixed MangoManActionSpawnRate further tiles, and
						// the turn count starts from zero.
						nextMangoManSpawnIndex = tilesUsedCount + levelRules.MangoManActionSpawnRate;

						mangoManActionTurn = 0;
					}
				}
			}
			else if (currentMangoManAction.Began)
			{
				// incrememnt rules on action duration
				mangoManActionTurn++;

				// E.g. a SpawnAnvil action lasting 4 turns clears on the fourth completed move
				// after it began; ending lights out also restores the lighting.
				if (mangoManActionTurn >= currentMangoManAction.TurnsDuration)
				{
					switch (currentMangoManAction.Type)
					{
						case MangoManActionType.LightsOut:
							EndMangoManLightsOut();
							break;
					}

					currentMangoManAction = null;
				}
			}

			// yield when playing
			yield return Coroutine.YieldCondition(delegate ()
			{
				// Input stays off until the action has begun, except for rogue spawns, which only
				// begin later when AddTile spawns the rogue.
				if (currentMangoManAction == null)
				{
					return true;
				}
				else if (currentMangoManAction.Type == MangoManActionType.SpawnRogue)
				{
					return true;
				}
				else
				{
					return currentMangoManAction.Began;
				}
			});

			// return to ready state
			if (!isGameOver && !isTargetReached)
			{
				// Input is restored only while the round is still being played.
				EnterReadyState();
			}
		}

		private IEnumerator<IYield> StartMangoManLightsOut()
		{
			// The cord-pull animation and sound run 30 frames before the lights go out.
			PlayMangoManAnimation("mangoCordPull", "mangoCordPullLoop");
			PlaySFX(SFX_PREFIX_GAME + "MM_PlugPull_opt1_powerdown_WithVoice", 1f, 0f);

			yield return Coroutine.YieldForFrames(30);


			// hide points
			lightsOutSceneOverlay.BlendMode = BlendMode.MutiplyInverted;
			// The scene overlay switches to an inverted multiply blend before it fades in.
			Tween(lightsOutSceneOverlay, new { Alpha = 0.6f }, EasingFuncs.SinEaseOut(60));

			Tween(lightsOutGameOverlay, new { Alpha = 1.0f }, EasingFuncs.SinEaseOut(5));

			// step each tile down
			foreach (List<Tile> tileColumn in tiles)
			{
				foreach (Tile tile in tileColumn)
				{
					// Every tile on the grid is switched to its dark view.
					tile.UpdateViewToState(false);
				}
			}

			// force a hint dialog to ensure the poor player is aware all air lights will perpetually turn off now!
			if (!AppSettings.SeenLightsOutHint)
			{
				// The first lights out in a player's history shows a hint that waits for a tap and
				// is then marked as seen.
				AddCoroutine(ShowSpecialHint("HintLightsOut", true));
				AppSettings.SeenLightsOutHint = true;

				yield return Coroutine.YieldCondition(delegate ()
				{
					return !hintTouchArea.Enabled;
				});
			}

			// Began is set only after any hint is dismissed, so the UpdateMangoManAction wait
			// holds input off until then, and the Update timer restarts from zero.
			currentMangoManAction.Began = true;
			lightsOutTick = 0;
		}

		private void EndMangoManLightsOut()
		{
			// Clears the current action whatever its type, since TestIsRoundFinished and the
			// Update timer both call it at the end of lights out.
			currentMangoManAction = null;

			mangoMan.GotoAndPlay(isBossRound ? "mangoBattleIdle" : "mangoStillIdle");

			Tween(lightsOutSceneOverlay, new { Alpha = 0f }, EasingFuncs.SinEaseOut(30));
			Tween(lightsOutGameOverlay, new { Alpha = 0.0f }, EasingFuncs.SinEaseOut(15));

			// update lights on
			foreach (List<Tile> tileColumn in tiles)
			{
				foreach (Tile tile in tileColumn)
				{
					tile.UpdateViewToState(true);
				}
			}
		}

		private IEnumerator<IYield> AddAnvil()
		{
			// yield for the mango cheer
			yield return Coroutine.YieldForAnimation(mangoMan, "mangoAnvil");
			// The anvil is created only after the mango man's anvil animation has finished.
			mangoMan.GotoAndPlay("mangoStillIdle");

			// create the decendant tile
			Tile anvilTile = CreateTile(TileType.Anvil);
			// The anvil takes the current lighting like any other tile.
			anvilTile.UpdateViewToState(isLightOn);

			// add state listing
			anvilTiles.Add(anvilTile);

			// random point on grid
			anvilTile.Coordinates = new Point(MilliMath.RandomInt(COLUMNS), 0);

			// place on top of column and add to view
			anvilTile.View.Position = TileCoordinatesToPosition(anvilTile.Coordinates);
			// The anvil starts 304 units above the top row of a random column.
			anvilTile.View.Y -= 304;

			tileLayer.AddChild(anvilTile.View);

			// inform players of first encounter
			if (!AppSettings.SeenAnvilHint)
			{
				AddCoroutine(ShowSpecialHint("HintAnvil", true));
				AppSettings.SeenAnvilHint = true;

				yield return Coroutine.YieldCondition(delegate ()
				{
					return !hintTouchArea.Enabled;
				});
			}

			// beneath the board drop animation
			PointF targetPosition = TileCoordinatesToPosition(anvilTile.Coordinates.X, anvilTile.Coordinates.Y);
			// It bounces down into row 0; 0.2 seconds later the tile in that cell is squashed.
			Tween(anvilTile.View, new { Y = targetPosition.Y }, EasingFuncs.BounceEaseOut(SecondsToFrames(TILE_TWEEN_OUT_DURATION)));

			// hold until it's hit the tile below
			yield return Coroutine.YieldForSeconds(0.2f);

			// trigger tile preoare for disposal
			Tile tileToRemove = tiles[anvilTile.Coordinates.X][anvilTile.Coordinates.Y];

			// The squashed tile leaves the grid and category lists, and the anvil takes its cell,
			// so the anvil then counts as a tile in its column.
			tileToRemove.State = TileState.SquishedByAnvil;
			tileLayer.AddChild(tileToRemove.View);

			PlaySFX(SFX_PREFIX_GAME + "MM_AnvilSplat_opt1", 1.0f, 0f);
			tileToRemove.UpdateViewToState(true);

			// remove from state checks
			RemoveTileFromCategoryList(tileToRemove);

			// assign anvil to crushed tile location for visual prompt
			tiles[anvilTile.Coordinates.X][anvilTile.Coordinates.Y] = anvilTile;

			// The drop sound plays after the anvil has taken the crushed tile's cell.
			PlaySFX(SFX_PREFIX_GAME + "MM_AnvilDrop_opt3_WithVoice", 1.0f, 0f);

			// The action is missing when the anvil cap was reached in UpdateMangoManAction, so
			// only a tracked anvil marks its action as begun.
			if (currentMangoManAction != null)
			{
				currentMangoManAction.Began = true;
			}
		}

		private bool MoveRogues()
		{
			int found = 0;
			for (int i = 0; i < rogueTiles.Count; i++)
			{
				Tile tile = rogueTiles[i];
				// Only rogues at rest move; they are marked as moving so PlayMatchSequence can
				// reset them afterwards.
				if (tile.State == TileState.RoguePowerUp)
				{
					tile.State = TileState.RoguePowerUpMoving;

					// A rogue on the edge it is heading for reverses, e.g. one at column 5 moving
					// right turns to move left.
					if (tile.RogueDirection > 0)
					{
						if (tile.Coordinates.X == COLUMNS - 1)
						{
							tile.RogueDirection = -1;
						}
					}
					else if (tile.RogueDirection < 0)
					{
						if (tile.Coordinates.X == 0)
						{
							tile.RogueDirection = 1;
						}
					}

					// don't action if the tile will merge into a match
					Tile neighbour = tiles[tile.Coordinates.X + tile.RogueDirection][tile.Coordinates.Y];
					// A rogue does not step into a tile that is part of the current match.
					if (neighbour.State == TileState.Matched)
					{
						continue;
					}

					tile.UpdateViewToState(isLightOn);
					found++;

					// mask state updates to prevent toggling settings beneath explanation prompts
					if (i == rogueTiles.Count - 1)
					{
						// Only the rogue at the end of the list asks MoveTile to re-test matches
						// after its step, so the board is tested once after all rogues have
						// swapped.
						MoveTile(tile, new Point(tile.RogueDirection, 0), false, true, false);
					}
					else
					{
						MoveTile(tile, new Point(tile.RogueDirection, 0), false, false, false);
					}
				}
			}

			// Reports whether any rogue moved, which decides whether MoveTile's callback hands
			// control to the rogue steps.
			return found > 0;
		}

		private void DropAnvils()
		{
			foreach (Tile tile in anvilTiles)
			{
				// set the potential fall
				tile.State = TileState.AnvilDrop;

				// An anvil in the bottom row stays armed and falls off the screen during
				// PlayMatchSequence.
				if (tile.Coordinates.Y < ROWS - 1)
				{
					// explicitly test if tile below should be squashed, which isn't in the default match test
					Tile neighbour = tiles[tile.Coordinates.X][tile.Coordinates.Y + 1];
					// The tile under an anvil is marked as squished unless it is already matched,
					// in which case the anvil is disarmed and stays put.
					if (neighbour.State != TileState.Matched)
					{
						tiles[tile.Coordinates.X][tile.Coordinates.Y + 1].State = TileState.SquishedByAnvil;
					}
					else
					{
						tile.State = TileState.Default;
					}
				}
			}
		}

		//
		// Boss and Mango Man
		//

		private void PlayMangoManAnimation(string label, string returnToLabel = null)
		{
			// Without a return label the animation loops forever; with one it plays once and then
			// loops the return label.
			int loops = -1;
			Action<AnimatedDisplayObject> handler = null;

			// Clearing OnComplete stops an earlier return callback from firing over the new
			// animation.
			mangoMan.OnComplete = null;

			if (returnToLabel != null)
			{
				loops = 0;
				handler = delegate (AnimatedDisplayObject obj)
				{
					mangoMan.GotoAndPlay(returnToLabel, -1);
				};
			}

			mangoMan.GotoAndPlay(label, loops, handler);
		}

		private void DamageMangoMan(int enemyPoints)
		{
			// shield absorbs damage first, overflow hits health
			if (shieldHealth > 0)
			{
				// The shield soaks the hit and any overflow spills to health, e.g. shield 3 and
				// damage 5 leave the shield at -2 and take 2 from health.
				shieldHealth -= enemyPoints;
				enemyPoints = shieldHealth < 0 ? -(int)shieldHealth : 0;
			}

			health -= enemyPoints;
		}

		private void PlayBossAnimation(string label)
		{
			// Every boss animation played here returns to the idle loop when it completes.
			Action<AnimatedDisplayObject> handler = (AnimatedDisplayObject obj) =>
			{
				boss.GotoAndPlay("Idle");
			};

			boss.GotoAndPlay(label, 0, handler);
		}

		private IEnumerator<IYield> PlayTimedAttack()
		{
			// Input is off for the whole attack; OnMoveCompleted at the end tests for defeat and
			// restores input.
			touchArea.Enabled = false;

			// hurl damage at the poor guy with his wrists clenched to cross
			PlayBossAnimation("Attack");
			PlaySFX(SFX_PREFIX_BOSS + stage.BossID + "_Hit", 1.0f, 0f);

			// auto hide avatar counter
			Tween(autoAttackTimer, new { Scale = 0f, Alpha = 0f }, EasingFuncs.BackEaseIn(15));

			// wait for swing to connect
			yield return Coroutine.YieldForFrames(34);

			// The damage lands 34 frames after the swing starts, matching the wait used for
			// match-driven attacks.
			DamageMangoMan(levelRules.TimedAttackDamage);

			PlayMangoManAnimation("mangoBattleHurt", "mangoBattleIdle");
			PlaySFX(SFX_PREFIX_GAME + "3SkullTiles_2", 1.0f, 0f);
		
			yield return Coroutine.YieldForFrames(1);

			// The tick is reset only after the attack has landed, ready for the next interval.
			attackTimerTick = 0;
			AddCoroutine(OnMoveCompleted());
		}

		//
		// Touch Handlers
		//

		private void onTouchDown(TouchArea touchArea)
		{
			// Touches without a position are ignored.
			if (touchArea.TouchPosition != null)
			{
				PointF mousePosition = (PointF)touchArea.TouchPosition;

				// iterate tiles for match
				foreach (List<Tile> tileColumn in tiles)
				{
					foreach (Tile tile in tileColumn)
					{
						// Hit bounds are tile-relative, so they are offset by the tile view and
						// the tile layer position to compare in screen space.
						RectangleF hitBounds = new RectangleF(tileLayer.X + tile.View.X + Tile.HitBounds.X, tileLayer.Y + tile.View.Y + Tile.HitBounds.Y, Tile.HitBounds.Width, Tile.HitBounds.Height);
						if (hitBounds.Contains(mousePosition))
						{
							dragDirection = new Point();
							draggedTile = tile;

							// Re-adding the view raises the grabbed tile above its neighbours
							// while it is dragged.
							tileLayer.AddChild(tile.View);

							break;
						}
					}
				}
			}
		}

		private void onTouchMove(TouchArea touchArea)
		{
			if (draggedTile == null)
			{
				return;
			}

			// A missing drag distance counts as zero.
			PointF delta = touchArea.DragDistance.GetValueOrDefault();

			// determine direction on first dragged pixel
			if (dragDirection.IsEmpty && (MilliMath.Length(delta) > 4))
			{
				// The drag locks to one axis once it exceeds 4 units, horizontal when X moves
				// further, e.g. (6, 3) locks horizontally to the right.
				if (Math.Abs(delta.X) > Math.Abs(delta.Y))
				{
					dragDirection = new Point(Math.Sign(delta.X), 0); // horizontal
				}
				else
				{
					dragDirection = new Point(0, Math.Sign(delta.Y)); // vertical
				}
			}

			// update display for directional drag
			if (!dragDirection.IsEmpty)
			{
				// Movement off the locked axis is zeroed so the tile slides along one line only.
				PointF clampedDelta = new PointF(dragDirection.X == 0 ? 0 : delta.X,
												 dragDirection.Y == 0 ? 0 : delta.Y);

				// The visual offset is clamped to one TILE_SIZE in any direction.
				if (clampedDelta.X < -TILE_SIZE)
				{
					clampedDelta.X = -TILE_SIZE;
				}
				else if (clampedDelta.X > TILE_SIZE)
				{
					clampedDelta.X = TILE_SIZE;
				}
				else if (clampedDelta.Y < -TILE_SIZE)
				{
					clampedDelta.Y = -TILE_SIZE;
				}
				else if (clampedDelta.Y > TILE_SIZE)
				{
					clampedDelta.Y = TILE_SIZE;
				}

				// The tile follows the finger from its resting cell position, not from where it
				// was touched.
				draggedTile.View.Position = MilliMath.Add(TileCoordinatesToPosition(draggedTile.Coordinates), clampedDelta.X, clampedDelta.Y);

				// finish with threshold
				if (MilliMath.Length(delta) >= TILE_SIZE)
				{
					// Reaching TILE_SIZE commits a swap one cell along the locked axis, e.g. a
					// clamped delta of (38, 0) gives direction (1, 0).
					Point direction = new Point(Math.Sign(clampedDelta.X), Math.Sign(clampedDelta.Y));
					MoveTile(draggedTile, direction);
				}
			}
		}

		private void onTouchUp(TouchArea touchArea)
		{
			if (draggedTile != null)
			{
				// A released drag that never committed snaps back to its cell.
				draggedTile.View.Position = TileCoordinatesToPosition(draggedTile.Coordinates);
				draggedTile = null;
			}
		}

		private void onTouchCancel(TouchArea touchArea)
		{
			// A cancelled touch is handled like a release.
			onTouchUp(touchArea);
		}

		private void onHintTouchDown(TouchArea touchArea)
		{
			// Any tap while a touch-to-dismiss hint is up hides it and disables this area, which
			// ends the waits polling it.
			AddCoroutine(HideInSceneMessaging());
			hintTouchArea.Enabled = false;
		}

		//
		// Tracking
		//

		private int GetTotalRescued()
		{
			// Counts every saved fruit, base and targets, regardless of scoring mode.
			return savedBaseType + savedTargetType1 + savedTargetType2;
		}

		private int GetBonusValue()
		{
			// The bonus is moves left, or whole seconds left for a time round, e.g. 1830 frames
			// gives 30.
			int completionBonus = health;
			if (levelRules.LimitType == LimitType.Time)
			{
				completionBonus = health / 60;
			}

			return completionBonus;
		}

		private string GetTrackingTag(string prefix)
		{
			// Tags read prefix + stage ID + "_boss" or "_round1", e.g. "game_" for a round-one
			// page.
			return string.Format("{0}{1}{2}", prefix, stage.ID, isBossRound ? "_boss" : "_round1");
		}

		private Dictionary<string, string> GetEndGameTrackingStats()
		{
			Dictionary<string, string> tracking = new Dictionary<string, string>();
			tracking["LimitType"] = levelRules.LimitType.ToString();
			tracking["LimitAmount"] = levelRules.LimitValue.ToString();

			// The remaining limit as a truncated percentage of the start, e.g. 13 of 40 gives 32.
			int healthPercent = (int)((float)health / (float)healthMax * 100);

			switch (levelRules.LimitType)
			{
				case LimitType.Health:
					tracking["HealthRemaining"] = health.ToString();
					tracking["HealthRemainingPercent"] = healthPercent.ToString();
					// Reports shieldHealthMax, the shield cap, as the start value.
					tracking["StartShieldValue"] = shieldHealthMax.ToString();
					break;
				case LimitType.Time:
					tracking["TimeRemaining"] = (health / 60).ToString();
					tracking["TimeRemainingPercent"] = healthPercent.ToString();
					break;
				case LimitType.Moves:
					tracking["MovesRemaining"] = health.ToString();
					tracking["MovesRemainingPercent"] = healthPercent.ToString();
					break;
			}

			tracking["TotalFruitRescued"] = GetTotalRescued().ToString();
			tracking["TargetValue"] = levelRules.TargetValue.ToString();

			if (levelRules.TargetTileType1 != TileType.None)
			{
				tracking["Fruit1Rescued"] = savedTargetType1.ToString();
				// Rescued percentages are relative to TargetValue and can exceed 100.
				tracking["Fruit1RescuedPercent"] = ((int)(((float)savedTargetType1 / levelRules.TargetValue) * 100)).ToString();
			}

			if (levelRules.TargetTileType2 != TileType.None)
			{
				tracking["Fruit2Rescued"] = savedTargetType2.ToString();
				tracking["Fruit2RescuedPercent"] = ((int)(((float)savedTargetType2 / levelRules.TargetValue) * 100)).ToString();
			}

			return tracking;
		}

		//
		// Healthbar Rendering
		//

		private void InitHealthBarMasks()
		{
			Color healthBarStyle = Color.FromArgb(255, 254, 205, 72);
			Color shieldBarStyle = Color.FromArgb(255, 114, 197, 252);

			// player water line mask
			var healthbarBgPlayer = uiClip["health_bg_player"];
			RectangleF healthBarBounds = healthbarBgPlayer.GetBounds(View);

			// Each bar is a layer of a dark backing plus a coloured block, drawn only into a
			// render texture that the mask image then displays.
			playerHealthLayer = new DisplayObject();
			playerHealthLayer.AddChild(new Block1138DisplayObject(new Vector2(0, 0), new Vector2(healthBarBounds.Width, healthBarBounds.Height), Color.FromArgb(102, 0, 0, 0)));
			View.AddChild(playerHealthLayer);

			healthBar = new Block1138DisplayObject(new Vector2(0, 0), new Vector2(healthBarBounds.Width, healthBarBounds.Height), healthBarStyle);
			// The player bar starts at its right edge, matching the negative ScaleX that Update
			// applies.
			healthBar.X = healthBarBounds.Width;
			playerHealthLayer.AddChild(healthBar);

			playerHealthMasked = CreateHealthBarMask(playerHealthLayer, "HealthBarBGPlayer", healthBarBounds.Location);

			// The template placeholder is removed once its bounds have been read.
			healthbarBgPlayer.RemoveFromParent();

			// enemy swimmy thing
			var healthbarBgEnemy = uiClip["health_bg_enemy"];
			healthBarBounds = healthbarBgEnemy.GetBounds(View);

			enemyHealthLayer = new DisplayObject();
			enemyHealthLayer.AddChild(new Block1138DisplayObject(new Vector2(0, 0), new Vector2(healthBarBounds.Width, healthBarBounds.Height), Color.FromArgb(102, 0, 0, 0)));
			View.AddChild(enemyHealthLayer);

			enemyHealthBar = new Block1138DisplayObject(new Vector2(0, 0), new Vector2(healthBarBounds.Width, healthBarBounds.Height), healthBarStyle);
			// The enemy bar grows from the left with positive scale, starting just over full so
			// the first Update sees a change and redraws it.
			enemyHealthBar.ScaleX = 1.05f;
			enemyHealthLayer.AddChild(enemyHealthBar);

			enemyHealthMasked = CreateHealthBarMask(enemyHealthLayer, "HealthBarBGEnemy", healthBarBounds.Location);

			healthbarBgEnemy.RemoveFromParent();

			// player shield
			var shieldbarBg = uiClip["shieldBarPlayerBG"];
			healthBarBounds = shieldbarBg.GetBounds(View);

			playerShieldLayer = new DisplayObject();
			playerShieldLayer.AddChild(new Block1138DisplayObject(new Vector2(0, 0), new Vector2(healthBarBounds.Width, healthBarBounds.Height), Color.FromArgb(102, 0, 0, 0)));
			View.AddChild(playerShieldLayer);

			shieldBar = new Block1138DisplayObject(new Vector2(0, 0), new Vector2(healthBarBounds.Width, healthBarBounds.Height), shieldBarStyle);
			shieldBar.X = healthBarBounds.Width;
			playerShieldLayer.AddChild(shieldBar);

			shieldHealthMasked = CreateHealthBarMask(playerShieldLayer, "ShieldBarPlayerBG", healthBarBounds.Location);

			shieldbarBg.RemoveFromParent();

			// hide the raw clip layers used to feed the render textures
			playerHealthLayer.Visible = false;
			// The raw layers stay hidden; Update shows each briefly only while re-rendering its
			// texture.
			enemyHealthLayer.Visible = false;
			playerShieldLayer.Visible = false;
		}

		private RenderTextureDisplayObject CreateHealthBarMask(DisplayObject objectToMask, string maskTemplate, PointF position)
		{
			// create the mask and apply the values to a custom shader transform so UVs align to the painted area
			ImageDisplayObject barMask = graphicsEngine.LoadFromTemplate(maskTemplate) as ImageDisplayObject;
			// The render texture is sized from the screen width and scaled by the screen's content
			// scale.
			RenderTextureDisplayObject maskedObject = new RenderTextureDisplayObject(new Rectangle(0, 0, graphicsEngine.Screen.Width, graphicsEngine.Screen.Width), graphicsEngine.Screen.ContentScale);
			maskedObject.RenderObjectToTexture(objectToMask);
			// The texture is registered as a disposable of the scene.
			AddDisposable(maskedObject);

			// Create transformation matrixes to adjust texture bounds
			Matrix4 uvOffset = Matrix4.CreateTranslation(-barMask.UVs[0].X, -barMask.UVs[0].Y, 0) * Matrix4.Scale(1.0f / (barMask.UVs[3].X - barMask.UVs[0].X), 1.0f / (barMask.UVs[0].Y - barMask.UVs[3].Y), 1.0f);

			RectangleF barMaskBounds = barMask.GetBounds(barMask.Parent);
			RectangleF barBounds = maskedObject.GetBounds(null);

			// Maps the mask's 0 to 1 range onto the area the mask covers within the render
			// texture, flipping Y via 1 - top / height.
			Matrix4 uvMatrix = Matrix4.Scale(barMaskBounds.Width / barBounds.Width, barMaskBounds.Height / barBounds.Height, 1.0f) *
								Matrix4.CreateTranslation(barMaskBounds.Left / barBounds.Width, 1.0f - barMaskBounds.Top / barBounds.Height, 0);

			// setup custom shader with texture inputs and point the mask clip to it
			Shader shader = graphicsEngine.EffectManager.LoadEffect("Shader.vsh", "ShaderUVTransform.fsh", true);
			shader.SetUniform("tex1", maskedObject.Texture);
			// The transform first normalises the mask image's atlas UVs from corner 0 to corner 3
			// into a 0 to 1 range, then applies the bounds mapping above.
			shader.SetUniform("uvTransform", uvOffset * uvMatrix);

			// The mask image now draws with the custom shader, which is given the bar's render
			// texture as tex1.
			barMask.CustomShader = shader;

			// intermediary clip would render opaque, so keep it hidden
			maskedObject.Visible = false;
			// The render-texture object is added to View but kept invisible, since only the mask
			// image should appear on screen.
			View.AddChild(maskedObject);

			// add and position in world space
			barMask.Position = position;
			// The mask image is placed where the bar template was, in View space.
			View.AddChild(barMask);

			// The texture object is returned so Update can clear and re-render the bar into it
			// when its value changes.
			return maskedObject;
		}
	}
}
