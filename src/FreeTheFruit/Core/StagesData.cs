/*
 * Holds a fixed, ordered campaign of six stages and tracks which one is being played. StagesData
 * walks the list: Restart resets progress and calls SetTargetTiles on both rule sets of every
 * stage, CurrentStage exposes the active stage, and LevelUp records it as completed and advances.
 * Restart must run before the first LevelUp, because the constructor leaves CompletedStages null.
 * Each Stage carries two LevelRules, one for the first round and one for the boss battle.
 * LevelRules picks target tiles from its TileSet, classifies tiles as target, enemy or Anvil, and
 * picks a random action from its LimitType.
 */
namespace FreeTheFruit.Core
{
    using System.Collections.Generic;
    using Millipede.Core;

    public class StagesData
    {
        /// <summary>
        /// Index into allStages of the stage being played; it starts at 0 and LevelUp keeps it
        /// within 0 to allStages.Count - 1.
        /// </summary>
        private int stageIndex;

        /// <summary>
        /// Play order is list order, because LevelUp only ever adds one to the index. Every first
        /// round scores by TargetTiles and alternates Moves and Time limits from stage1 to stage6.
        /// Every boss battle scores by AnyTiles against a Health limit and adds Skull enemy tiles.
        /// Timed attack intervals shrink from 240 to 135 across the six stages.
        /// </summary>
        private readonly List<Stage> allStages = new List<Stage>
        {
            new Stage
            {
                // The stage5 boss battle leaves Watermelon out of its tile set although its first
                // round includes it. Both stage5 and stage6 boss battles drop to one target tile
                // type, while their first rounds use two.
                ID = "stage1",
                BossID = BossID.BossSecurity,
                Location = "Brisbane",
                Round1Rules = new LevelRules
                {
                    ScoringMode = ScoringMode.TargetTiles,
                    LimitType = LimitType.Moves,
                    LimitValue = 10,
                    TileSet = new List<TileType>
                    {
                        TileType.Strawberry,
                        TileType.Apple,
                        TileType.Orange,
                        TileType.Watermelon
                    },

                    TargetTileTypes = 1,
                    TargetValue = 20,
                    TargetTilesSpawnRate = 8,
                    TargetTilesCap = 20,
                    MangoManActionSpawnRate = 150
                },

                BossBattleRules = new LevelRules
                {
                    ScoringMode = ScoringMode.AnyTiles,
                    TargetValue = 50,
                    LimitType = LimitType.Health,
                    LimitValue = 10,
                    // Tile set can contain 4 tiles, 1 of which will be a target tile
                    TileSet = new List<TileType>
                    {
                        TileType.Strawberry,
                        TileType.Apple,
                        TileType.Orange,
                        TileType.Watermelon
                    },

                    TargetTileTypes = 1,
                    TargetTilesSpawnRate = 12,
                    TargetTilesCap = 12,
                    EnemyTileSet = new List<TileType>{ TileType.Skull },
                    EnemyTilesSpawnRate = 10,
                    EnemyTilesCap = 10,
                    MangoManActionSpawnRate = 150,
                    TimedAttackInterval = 240,
                    TimedAttackDamage = 2
                }
            },

            new Stage
            {
                ID = "stage2",
                BossID = BossID.BossBoostie,
                Location = "Adelaide",
                Round1Rules = new LevelRules
                {
                    ScoringMode = ScoringMode.TargetTiles,
                    LimitType = LimitType.Time,
                    LimitValue = 30,
                    TileSet = new List<TileType>
                    {
                        TileType.Apple,
                        TileType.Blueberry,
                        TileType.Carrot,
                        TileType.Strawberry,
                        TileType.Banana
                    },

                    TargetTileTypes = 1,
                    TargetValue = 25,
                    TargetTilesSpawnRate = 8,
                    TargetTilesCap = 20,
                    MangoManActionSpawnRate = 125
                },

                BossBattleRules = new LevelRules
                {
                    ScoringMode = ScoringMode.AnyTiles,
                    LimitType = LimitType.Health,
                    LimitValue = 30,
                    TileSet = new List<TileType>
                    {
                        TileType.Apple,
                        TileType.Blueberry,
                        TileType.Carrot,
                        TileType.Strawberry,
                        TileType.Banana
                    },

                    TargetTileTypes = 1,
                    TargetValue = 100,
                    TargetTilesSpawnRate = 12,
                    TargetTilesCap = 10,
                    EnemyTileSet = new List<TileType> { TileType.Skull },
                    EnemyTilesSpawnRate = 12,
                    EnemyTilesCap = 10,
                    MangoManActionSpawnRate = 125,
                    TimedAttackInterval = 210,
                    TimedAttackDamage = 4
                }
            },

            new Stage
            {
                ID = "stage3",
                BossID = BossID.BossSurfer,
                Location = "Sydney",
                Round1Rules = new LevelRules
                {
                    ScoringMode = ScoringMode.TargetTiles,
                    LimitType = LimitType.Moves,
                    LimitValue = 25,
                    TileSet = new List<TileType>
                    {
                        TileType.Apple,
                        TileType.Strawberry,
                        TileType.Orange,
                        TileType.Watermelon,
                        TileType.Pineapple
                    },

                    TargetTileTypes = 1,
                    TargetValue = 40,
                    TargetTilesSpawnRate = 8,
                    TargetTilesCap = 20,
                    MangoManActionSpawnRate = 100
                },
        
                BossBattleRules = new LevelRules
                {
                    ScoringMode = ScoringMode.AnyTiles,
                    TargetValue = 50,
                    LimitType = LimitType.Health,
                    LimitValue = 20,
                    // Tile set can contain 5 tiles, 1 of which will be a target tile
                    TileSet = new List<TileType>
                    {
                        TileType.Apple,
                        TileType.Strawberry,
                        TileType.Orange,
                        TileType.Watermelon,
                        TileType.Pineapple
                    },

                    TargetTileTypes = 1,
                    TargetTilesSpawnRate = 10,
                    TargetTilesCap = 6,
                    EnemyTileSet = new List<TileType>{ TileType.Skull },
                    EnemyTilesSpawnRate = 10,
                    EnemyTilesCap = 12,
                    MangoManActionSpawnRate = 100,
                    TimedAttackInterval = 180,
                    TimedAttackDamage = 4
                }
            },

            new Stage
            {
                ID = "stage4",
                BossID = BossID.BossPolice,
                Location = "Perth",
                Round1Rules = new LevelRules
                {
                    ScoringMode = ScoringMode.TargetTiles,
                    LimitType = LimitType.Time,
                    LimitValue = 30,
                    TileSet = new List<TileType>
                    {
                        TileType.Apple,
                        TileType.Blueberry,
                        TileType.Carrot,
                        TileType.Pineapple,
                        TileType.Strawberry,
                    },

                    TargetTileTypes = 2,
                    TargetValue = 12,
                    TargetTilesSpawnRate = 8,
                    TargetTilesCap = 20,
                    MangoManActionSpawnRate = 80
                },

                BossBattleRules = new LevelRules
                {
                    ScoringMode = ScoringMode.AnyTiles,
                    LimitType = LimitType.Health,
                    LimitValue = 80,
                    TileSet = new List<TileType>
                    {
                        TileType.Apple,
                        TileType.Blueberry,
                        TileType.Carrot,
                        TileType.Pineapple,
                        TileType.Strawberry
                    },

                    TargetTileTypes = 2,
                    TargetValue = 100,
                    TargetTilesSpawnRate = 8,
                    TargetTilesCap = 20,
                    EnemyTileSet = new List<TileType> { TileType.Skull },
                    EnemyTilesSpawnRate = 8,
                    EnemyTilesCap = 20,
                    MangoManActionSpawnRate = 80,
                    TimedAttackInterval = 167,
                    TimedAttackDamage = 10
                }
            },

            new Stage
            {
                ID = "stage5",
                BossID = BossID.BossCleaner,
                Location = "Darwin",
                Round1Rules = new LevelRules
                {
                    ScoringMode = ScoringMode.TargetTiles,
                    LimitType = LimitType.Moves,
                    LimitValue = 40,
                    TileSet = new List<TileType>
                    {
                        TileType.Apple,
                        TileType.Banana,
                        TileType.Blueberry,
                        TileType.Carrot,
                        TileType.Strawberry,
                        TileType.Watermelon
                    },

                    TargetTileTypes = 2,
                    TargetValue = 15,
                    TargetTilesSpawnRate = 10,
                    TargetTilesCap = 18,
                    MangoManActionSpawnRate = 60
                },
        
                BossBattleRules = new LevelRules
                {
                    ScoringMode = ScoringMode.AnyTiles,
                    TargetValue = 100,
                    LimitType = LimitType.Health,
                    LimitValue = 65,
                    TileSet = new List<TileType>
                    {
                        TileType.Apple,
                        TileType.Banana,
                        TileType.Blueberry,
                        TileType.Carrot,
                        TileType.Strawberry
                    },

                    TargetTileTypes = 1,
                    TargetTilesSpawnRate = 10,
                    TargetTilesCap = 8,
                    EnemyTileSet = new List<TileType> { TileType.Skull },
                    EnemyTilesSpawnRate = 12,
                    EnemyTilesCap = 10,
                    MangoManActionSpawnRate = 60,
                    TimedAttackInterval = 150,
                    TimedAttackDamage = 6
                }
            },

            new Stage
            {
                ID = "stage6",
                BossID = BossID.BossJanine,
                Location = "Melbourne",
                Round1Rules = new LevelRules
                {
                    ScoringMode = ScoringMode.TargetTiles,
                    LimitType = LimitType.Time,
                    LimitValue = 60,
                    TileSet = new List<TileType>
                    {
                        TileType.Apple,
                        TileType.Blueberry,
                        TileType.Orange,
                        TileType.Pineapple,
                        TileType.Strawberry,
                        TileType.Watermelon
                    },

                    TargetTileTypes = 2,
                    TargetValue = 15,
                    TargetTilesSpawnRate = 10,
                    TargetTilesCap = 15,
                    MangoManActionSpawnRate = 50
                },

                BossBattleRules = new LevelRules
                {
                    ScoringMode = ScoringMode.AnyTiles,
                    LimitType = LimitType.Health,
                    LimitValue = 50,
                    TileSet = new List<TileType>
                    {
                        TileType.Apple,
                        TileType.Blueberry,
                        TileType.Orange,
                        TileType.Pineapple,
                        TileType.Watermelon
                    },

                    TargetTileTypes = 1,
                    TargetValue = 100,
                    TargetTilesSpawnRate = 12,
                    TargetTilesCap = 9,
                    EnemyTileSet = new List<TileType> { TileType.Skull },
                    EnemyTilesSpawnRate = 10,
                    EnemyTilesCap = 10,
                    MangoManActionSpawnRate = 45,
                    TimedAttackInterval = 135,
                    TimedAttackDamage = 5
                }
            }
        };

        /// <summary>
        /// Leaves stageIndex at 0, IsGameComplete false, CompletedStages null and no target tiles
        /// chosen; Restart sets all of these up.
        /// </summary>
        public StagesData()
        {
        }

        /// <summary>
        /// Set only by LevelUp on the last stage and cleared by Restart.
        /// </summary>
        public bool IsGameComplete { get; private set; }

        /// <summary>
        /// Never out of range: LevelUp stops advancing at the last stage, so after completion this
        /// still returns stage6.
        /// </summary>
        public Stage CurrentStage
        {
            get
            {
                return this.allStages[this.stageIndex];
            }
        }

        public List<Stage> CompletedStages { get; private set; }

        /// <summary>
        /// Call once per finished stage, after Restart has created CompletedStages.
        /// </summary>
        public void LevelUp()
        {
            // Added before the index moves, so the list receives the stage just played rather than
            // the next one.
            this.CompletedStages.Add(this.CurrentStage);
            // With six stages the last index is 5. LevelUp on stage6 marks the game complete and
            // leaves the index at 5, while LevelUp on stage3 (index 2) moves to stage4.
            if (this.stageIndex == this.allStages.Count - 1)
            {
                this.IsGameComplete = true;
            }
            else
            {
                this.stageIndex++;
            }
        }

        /// <summary>
        /// Starts a new campaign and must precede the first LevelUp.
        /// </summary>
        public void Restart()
        {
            this.stageIndex = 0;
            this.IsGameComplete = false;
            // A new list, so any reference to the previous run's completed stages keeps its
            // contents.
            this.CompletedStages = new List<Stage>();

            // Redraws the targets of every stage up front, so each new run can get different
            // target fruit from the same tile sets.
            foreach (var item in allStages)
            {
                item.Round1Rules.SetTargetTiles();
                item.BossBattleRules.SetTargetTiles();
            }
        }
    }

    /// <summary>
    /// One campaign step: an ID, a boss, a location and the rules for its two phases.
    /// </summary>
    public class Stage
    {
        public Stage()
        {
        }
        
        public string ID { get; set; }
        
        public BossID BossID { get; set; }
        
        public string Location { get; set; }
        
        public LevelRules Round1Rules { get; set; }

        public LevelRules BossBattleRules { get; set; }

        /// <summary>
        /// Neither this nor BossBattleBonus is assigned in this file, so both start at 0.
        /// </summary>
        public int FruitRescued { get; set; }

        public int BossBattleBonus { get; set; }
    }

    /// <summary>
    /// Plain holder for a chosen action's type, how many turns it lasts and whether it has started.
    /// </summary>
    public class MangoManAction
    {
        public MangoManAction()
        {
        }
        
        public MangoManActionType Type { get; set; }
        
        public int TurnsDuration { get; set; }
        
        public bool Began { get; set; }
    }

    /// <summary>
    /// Settings for one phase of a stage, plus the target tiles drawn from TileSet by
    /// SetTargetTiles.
    /// </summary>
    public class LevelRules
    {
        public LevelRules()
        {
        }
        
        public ScoringMode ScoringMode { get; set; }
        
        /// <summary>
        /// Read together with ScoringMode: first rounds here count target tiles, boss battles count
        /// any tiles.
        /// </summary>
        public int TargetValue { get; set; }

        public LimitType LimitType { get; set; }

        /// <summary>
        /// Read together with LimitType: a move count, a time amount or a health amount.
        /// </summary>
        public int LimitValue { get; set; }

        // Tile types that can spawn
        public List<TileType> TileSet { get; set; }
        /// <summary>
        /// TileSet minus the chosen target types. It stays null until SetTargetTiles runs and is
        /// replaced with a new list on each call.
        /// </summary>
        public List<TileType> BaseTileSet { get; private set; }

        /// <summary>
        /// Both target types keep their default value until SetTargetTiles assigns them.
        /// TargetTileType2 is assigned only when TargetTileTypes is 2.
        /// </summary>
        public TileType TargetTileType1 { get; private set; }
        public TileType TargetTileType2 { get; private set; }
        // Number of target tile types taken from the tile set
        public int TargetTileTypes { get; set; }
        // Maximum number of target tiles that will spawn at one time
        public int TargetTilesCap { get; set; }
        // Rate at which these tiles will spawn
        public int TargetTilesSpawnRate { get; set; }

        // Enemy tile types that can spawn
        public List<TileType> EnemyTileSet { get; set; }
        // Maximum number of enemy tiles that will spawn at one time
        public int EnemyTilesCap { get; set; }
        // Rate at which these tiles will spawn
        public int EnemyTilesSpawnRate { get; set; }

        /// <summary>
        /// Set per phase and lower in later stages (150 in stage1 down to 45 in the stage6 boss
        /// battle). Round and boss values match except in stage6.
        /// </summary>
        public int MangoManActionSpawnRate { get; set; }

        // Timed attack interval
        public int TimedAttackInterval { get; set; }

        // Timed attack damage
        public int TimedAttackDamage { get; set; }

        /// <summary>
        /// The None check stops a tile of type None from counting as a target while no target type
        /// is assigned.
        /// </summary>
        public bool IsTileTargetType1(TileType type)
        {
            return 
                TargetTileType1 != TileType.None && 
                type == this.TargetTileType1;
        }

        /// <summary>
        /// When only one target type is in use, TargetTileType2 is never assigned, and this relies
        /// on that unassigned value matching no real tile.
        /// </summary>
        public bool IsTileTargetType2(TileType type)
        {
            return
                TargetTileType2 != TileType.None &&
                type == this.TargetTileType2;
        }

        /// <summary>
        /// First-round rules leave EnemyTileSet unset, so this returns false for every tile there.
        /// </summary>
        public bool IsTileFromEnemySet(TileType type)
        {
            return
                EnemyTileSet != null &&
                EnemyTileSet.Contains(type);
        }

        /// <summary>
        /// Only Anvil counts, whatever this instance's settings are.
        /// </summary>
        public bool IsTileFromMangoManSet(TileType type)
        {
            return type == TileType.Anvil;
        }

        /// <summary>
        /// Picks one action at random from those allowed by LimitType.
        /// </summary>
        public MangoManActionType GetMangoManAction()
        {
            var types = new List<MangoManActionType>();

            // Health offers only SpawnRogue, so boss battles here always get SpawnRogue. Time
            // offers three choices and Moves two, with Anvil spawns in both.
            switch (this.LimitType)
            {
                case LimitType.Health:
                    types.Add(MangoManActionType.SpawnRogue);
                    break;
                case LimitType.Time:
                    types.Add(MangoManActionType.LightsOut);
                    types.Add(MangoManActionType.SpawnAnvil);
                    types.Add(MangoManActionType.SpawnRogue);
                    break;
                case LimitType.Moves:
                    types.Add(MangoManActionType.SpawnAnvil);
                    types.Add(MangoManActionType.SpawnRogue);
                    break;
            }

            // For a Time limit types.Count is 3, so RandomInt is given 3 and its result indexes
            // LightsOut, SpawnAnvil or SpawnRogue.
            return types[MilliMath.RandomInt(types.Count)];
        }

        /// <summary>
        /// Needs a non-empty TileSet holding at least TargetTileTypes entries, because the first
        /// one or two entries are read directly.
        /// </summary>
        public void SetTargetTiles()
        {
            // The result is not assigned, so the reordering happens on TileSet itself. That is why
            // repeated calls can choose different targets.
            TileSet.Shuffle();
            TargetTileType1 = this.TileSet[0];

            // Only the values 1 and 2 are handled; with 1, the second target is left untouched.
            if (TargetTileTypes == 2)
            {
                TargetTileType2 = this.TileSet[1];
            }

            this.BaseTileSet = new List<TileType>();
            // The loop starts past the targets. For the stage4 first round, five tiles with
            // TargetTileTypes 2 leave the last three shuffled tiles as the base set. For the
            // stage1 first round, four tiles with 1 target leave three.
            for (int i = TargetTileTypes; i < this.TileSet.Count; i++)
            {
                this.BaseTileSet.Add(this.TileSet[i]);
            }
        }
    }
}
