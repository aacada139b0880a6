namespace Itza
{
    /// <summary>
    /// The sound effects; each member plays Content/Audio/[member].wav.
    /// </summary>
    public enum AudioEffects
    {
        ActionShift,
        ActionSwap,
        Back,
        BatOfDeath,
        Bird,
        Border,
        Cancel,
        CancelMenu,
        Click,
        Collide,
        Confirm,
        CoyopaRevenge,
        DefaultAmbient,
        Denied,
        Deselect,
        DivineItzamna,
        Explode,
        ExplodeFailure,
        Fanfare,
        Fire,
        GameOver,
        GiftOfXamanEk,
        GraspOfCizin,
        Healing,
        IxchelHealing,
        IxtabKiss,
        JadeOfCacoch,
        JaguarLeap,
        MenuBack,
        MenuCancel,
        MenuClick,
        MenuConfirm,
        MenuError,
        MenuMove,
        MenuSelect,
        MenuUpDown,
        Move,
        ObsidianCover,
        PauseIn,
        PlumedSerpent,
        PumaStride,
        Rain,
        RumbleOfCoyopa,
        ScrollMenu,
        Select,
        SelectMenu,
        SerpentBite,
        Shift,
        Succes,
        SunOfGukumatz,
        Swap2,
        Thunder,
        ToltexAnger,
        ToltexRage,
        ToltexWrath,
        ZipacnaArrogance,
    }

    /// <summary>
    /// One player or two. Normal is another name for SinglePlayer.
    /// </summary>
    public enum GameMode : byte
    {
        SinglePlayer,
        TwoPlayer,
        Normal = SinglePlayer,
    }

    /// <summary>
    /// Indexes the lists kept per difficulty (unique tiles, actions, score lists), in this order.
    /// </summary>
    public enum DifficultyLevel : byte
    {
        Easy,
        Normal,
        Hard,
    }

    /// <summary>
    /// The row of the tile sheet the tiles are cut from.
    /// </summary>
    public enum TileType : byte
    {
        Normal,
        Colored,
    }

    /// <summary>
    /// A player's board.
    /// </summary>
    public enum PlayerStatusEnum
    {
        Playing,
        Won,
        Lost,
    }

    /// <summary>
    /// An extra swap or shift flying to the counters.
    /// </summary>
    public enum ActionTypeEnum
    {
        Swap,
        Shift,
    }

    /// <summary>
    /// Indexes SpriteManager.PowerUps: a clock's effect when it runs out.
    /// </summary>
    public enum PowerUpParticleEffectsEnum
    {
        SunOfGukumatz = 10,
        IxtabKiss = 15,
    }

    /// <summary>
    /// Indexes each player's SpriteManager.Effects: LevelComplete, TileFireball and TileShine.
    /// </summary>
    public enum Sprite
    {
        CircleGreen = 1,
        StarExplosion = 3,
        SparkleBlue = 4,
    }

    /// <summary>
    /// Indexes each player's SpriteManager.Effects: Fizzle.
    /// </summary>
    public enum AnimEffectsEnum
    {
        ExplodeFailure = 9,
    }

    /// <summary>
    /// How many times an effect is triggered for one burst.
    /// </summary>
    public enum MaxActiveParticles
    {
        SparkleBlue = 5,
        StarExplosion = 250,
    }

    /// <summary>
    /// Indexes SpriteManager.PowerUps: PowerUpMedal, the burst at the medal.
    /// </summary>
    public enum PowerUpEnum
    {
        SingleClear = 2,
    }
}
