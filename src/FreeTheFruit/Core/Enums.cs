/*
 * The game's enums. Where a default (zero) value is read as "nothing set", None comes first.
 */
namespace FreeTheFruit.Core
{
    /// <summary>
    /// Screens FreeTheFruitApp.JumpToScreen routes: scene screens, then the overlay screens the
    /// IAppScreenCoordinator shows.
    /// </summary>
    public enum AppScreens
    {
        None,
        Home,
        ComicIntro,
        LevelIntro,
        Round,
        Round1Walkthrough,
        BossIntro,
        BossBattleWalkthrough,
        GameVictory,
        Pause,
        Coupons,
        Leaderboard,
        Terms,
        UnlockCode,
        CouponWinner,
        CouponFruitMessage,
        BlenderTutorial
    }

    /// <summary>
    /// None must be the default: an unassigned target type matches no real tile. The names are
    /// used as art template keys ("Fruit" or "Tile" + name).
    /// </summary>
    public enum TileType
    {
        None,
        Apple,
        Banana,
        Blueberry,
        Carrot,
        Orange,
        Pineapple,
        Strawberry,
        Watermelon,
        Skull,
        Anvil,
        Empty
    }

    /// <summary>
    /// A new tile is in state None, which is the only state in which fruit react to matches.
    /// </summary>
    public enum TileState
    {
        None,
        Default,
        Matched,
        MatchedDispose,
        AnvilDrop,
        SquishedByAnvil,
        NewBombPowerUp,
        NewColumnPowerUp,
        NewCrossPowerUp,
        NewMagnetPowerUp,
        NewRowPowerUp,
        NewXCrossPowerUp,
        BombPowerUp,
        ColumnPowerUp,
        CrossPowerUp,
        MagnetPowerUp,
        RowPowerUp,
        XCrossPowerUp,
        RoguePowerUp,
        RoguePowerUpMoving
    }

    public enum Direction
    {
        Horizontal,
        Vertical
    }

    public enum ScoringMode
    {
        TargetTiles,
        AnyTiles
    }

    public enum LimitType
    {
        Moves,
        Time,
        Health,
        Tiles
    }

    /// <summary>
    /// The names are art library and template prefixes.
    /// </summary>
    public enum BossID
    {
        BossSecurity,
        BossBoostie,
        BossSurfer,
        BossPolice,
        BossCleaner,
        BossJanine
    }

    public enum MangoManActionType
    {
        LightsOut,
        SpawnAnvil,
        SpawnRogue
    }

    public enum StepInteractionType
    {
        Tap,
        Match,
        Timer,
        AutoPlay
    }

    public enum StepCustomCoroutine
    {
        None,
        BonusHealth,
        BossAutoAttack
    }

    public enum BlenderTutorialSteps
    {
        None,
        Intro,
        DismissIntro,
        BeforeBlend1,
        BeforeBlend2,
        DismissBlend,
        AfterBlend1,
        AfterBlend2,
        Complete,
        GameVictoryBlend1,
        GameVictoryBlend2,
        GameVictoryBlend3,
        GameVictoryBlendDismiss
    }

    public enum CouponStatus
    {
        None,
        Claimed,
        Redeemed,
        Expired
    }

    /// <summary>
    /// The lower-case names are the server's leaderboard names and the cache keys.
    /// </summary>
    public enum LeaderboardType
    {
        ThisWeek,
        LastWeek,
        AllTime
    }

    /// <summary>
    /// A player with no account (None) is one still to register: FreeTheFruitApp registers when
    /// the status is Registering, and CheckToken reports None when there is no user ID.
    /// </summary>
    public enum PlayerStatus
    {
        None,
        Registering = None,
        Registered,
        Authenticated
    }

    public enum UnlockCodes
    {
        None,
        Supernovas,
        DoubleFruit,
        ExtraMoves,
        ExtraLife,
        FruitShower,
        SugarRush
    }

    public enum UnlockCodeTypes
    {
        None,
        Normal,
        Gold
    }
}
