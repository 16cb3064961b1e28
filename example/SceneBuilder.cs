/*
 * Builds the game scene and two small demo scenes in code, for the host to print and drive.
 * BuildGame opens a scene and creates the prefabs first. It then creates the top-level objects in
 * a fixed order kept in a list and adds components with named serialized fields through the Wiring
 * helpers. Next it parents every top-level object under one Game root that carries the central
 * controllers, fills the cross-references with Set calls, and activates the scene last. GameScene
 * collects the references the host reads. The private helpers build prefabs, eyes, shrouds,
 * launchers, containers, spawner configs and group spawners with fixed settings, and each call
 * makes new objects.
 */
using System.Collections.Generic;
using Assets.BravoVio.StackEyes.Gameplay.Output;
using Assets.BravoVio.StackEyes.Scripts.Gameplay.Game.Common;
using Assets.BravoVio.StackEyes.Scripts.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Animations;
using BravoVio.StackEyes.Gameplay.Cameras;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Common.Math;
using BravoVio.StackEyes.Gameplay.Controllers;
using BravoVio.StackEyes.Gameplay.Controllers.Misc;
using BravoVio.StackEyes.Gameplay.Customizing;
using BravoVio.StackEyes.Gameplay.Effects;
using BravoVio.StackEyes.Gameplay.Game;
using BravoVio.StackEyes.Gameplay.Game.Common;
using BravoVio.StackEyes.Gameplay.Game.Level;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using BravoVio.StackEyes.Gameplay.Game.Stack.Cleaners;
using BravoVio.StackEyes.Gameplay.Game.Stack.Containers;
using BravoVio.StackEyes.Gameplay.Game.Stack.Movings;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Scalers;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using BravoVio.StackEyes.Gameplay.Input;
using BravoVio.StackEyes.Gameplay.Renderers;
using BravoVio.StackEyes.Gameplay.Sound;
using BravoVio.StackEyes.Gameplay.Tutorial;
using BravoVio.StackEyes.Screenshots;
using BravoVio.StackEyes.Scripts.Gameplay.Controllers.SpeedStart;
using DeviseDisplay;
using UnityEngine;
using UnityEngine.UI;
using static StackEyes.Example.Wiring;
using Tree = BravoVio.StackEyes.Gameplay.Game.Level.Tree;

namespace StackEyes.Example
{
    /// <summary>
    /// The objects of a built scene that the host prints and drives.
    /// </summary>
    public sealed class GameScene
    {
        /// <summary>
        /// The Game object that every top-level object is parented under and that holds the central
        /// controllers; BuildGame assigns each field of this class.
        /// </summary>
        public GameObject Root;
        public GameplayController Gameplay;
        public ScoreController Score;
        public EndGameController EndGame;
        public GameCustomizer Customizer;
        /// <summary>
        /// Program clicks it only while it is active in the hierarchy.
        /// </summary>
        public Button SpeedStartButton;
        public PlayerController Player;
        public JumpController Jump;
        public StackController Stack;
        public StackHeightController Height;
        public SpawnController Spawn;
        public Camera Camera;
        public Zoomer Zoomer;
        public Follower Follower;
        public Transform HighscoreMarker;
        public Transform Shaker;
        /// <summary>
        /// Left shroud at index 0, right at index 1, as passed to ShroudController.
        /// </summary>
        public Shroud[] Shrouds;
        public StarSpawner Stars;
        public Animator Tutorial;
        public SpriteRenderer Fade;
        public GameObject Tree;
        public GameObject StoneRemover;
        public GameObject Warning;
        /// <summary>
        /// Filled by BuildGame's Effect helper as each effect prefab is made, in the order
        /// Firework1, Firework2, Hit, Smoke, Flash.
        /// </summary>
        public List<GameObject> Effects = new List<GameObject>();
    }

    /// <summary>
    /// Builds each scene in code as the Unity scene holds it: objects, components, serialized settings and
    /// references. Call Engine.Reset() or Engine.UnloadScene() first; the built scene is activated.
    /// </summary>
    public static class SceneBuilder
    {
        /// <summary>
        /// The stone prefab's collider width and height; the fragile stone's crashed collider
        /// reuses the width.
        /// </summary>
        private const float StoneWidth = 1.6f;
        private const float StoneHeight = 0.6f;
        /// <summary>
        /// The player object is put on this layer before IgnoreLayerCollision pairs it with
        /// StoneRemoverLayer.
        /// </summary>
        private const int PlayerLayer = 8;
        private const int StoneRemoverLayer = 14;

        /// <summary>
        /// All objects are created between BeginScene and ActivateScene; prefabs come first because
        /// later components take them as templates.
        /// </summary>
        public static GameScene BuildGame()
        {
            Engine.BeginScene();
            // The project's layer collision matrix: the stone remover lets the player fall past.
            Physics2D.IgnoreLayerCollision(PlayerLayer, StoneRemoverLayer);
            var scene = new GameScene();
            // Two sprite collections of eight blank sprites each, handed to the
            // SpriteCollectionProvider that all three stone containers share.
            var collections = new[] { Collection(8), Collection(8) };
            var stonePrefab = StonePrefab("Stone", false);
            var fragilePrefab = StonePrefab("FragileStone", true);
            var spikyPrefab = ObstaclePrefab("SpikyStone", Obstacle.TypeEnum.SpikyStone);
            var ballPrefab = ObstaclePrefab("Ball", Obstacle.TypeEnum.Ball);
            var coinPrefab = CoinPrefab();
            var starPrefab = Prefab("Star", go => go.Add<Star>());
            var perfectStarPrefab = Prefab("PerfectStar", go => go.Add<PerfectStar>("offset", new Vector3(0, 0.5f, 0),
                "text", go.transform.Child("Text").Add<TextMesh>()));
            // Makes a named prefab and appends it to scene.Effects, so that list follows the order
            // of Effect calls.
            GameObject Effect(string name) => Prefab(name, go => scene.Effects.Add(go));

            // The root comes last, so its controllers (the game's hub) handle each event after the parts do,
            // and the player comes first, so that its jump handles a press before the game start does.
            var tops = new List<GameObject>();
            // Calls Child with no parent transform, so the object starts at the top level; tops
            // records the creation order that the parenting loop keeps.
            GameObject Top(string name, float x = 0, float y = 0, float z = 0)
            {
                var top = ((Transform)null).Child(name, x, y, z);
                tops.Add(top);
                return top;
            }

            // At (0, 0.5, 1) with a 1 by 1 collider, the player's bottom edge starts at y 0, the
            // ground's top.
            var playerObject = Top("Player", 0, 0.5f, 1);
            playerObject.layer = PlayerLayer;
            // The score starts early: the high-score marker reads the best score in its own Start.
            var score = scene.Score = Top("Score").Add<ScoreController>("maxMultiplayer", 3, "bonusMultiplayer", 5);
            // Input is created before the speed-start button and the ground, early in the list of
            // top-level objects.
            var input = Top("Input").Add<InputController>();
            var buttonObject = Top("SpeedStartButton");
            var button = scene.SpeedStartButton = buttonObject.Add<Button>();

            // The ground: an island whose top at y 0 is the tower's foot; what falls past it meets the stone remover.
            var ground = Top("Ground");
            // A box 12 wide and 1 tall, offset down by half its height, spans x -6 to 6 and y -1
            // to 0.
            ground.Add<BoxCollider2D>("size", new Vector2(12, 1), "offset", new Vector2(0, -0.5f));
            var height = scene.Height = ground.Add<StackHeightController>("heightMargin", 0f);
            var groundVisual = ground.transform.Child("GroundVisual");
            // The visual child, not the ground itself, is what GroundShaker receives as its
            // shaker, so the collider stays in place.
            scene.Shaker = groundVisual.transform;
            groundVisual.Add<RandomSpriteInitializer>("sprites", new[] { Blank(), Blank() });
            // Its jump and height references are filled in the wiring block near the end.
            var groundShaker = ground.Add<GroundShaker>("minShakeHeight", 1.5f, "shakeStrength", 0.1f, "duration", 0.3f, "interval", 0.05f);
            // Placed at y -8 with a 40 by 2 box, it covers x -20 to 20 and y -9 to -7, well below
            // the ground.
            scene.StoneRemover = Top("StoneRemover", 0, -8);
            scene.StoneRemover.Add<BoxCollider2D>("size", new Vector2(40, 2));
            scene.StoneRemover.Add<StoneRemover>();
            // With its 0.6 by 3 trigger box centred at y 1.5, the tree spans y 0 to 3, standing on
            // the ground at x -4.6.
            scene.Tree = Top("Tree", -4.6f, 1.5f);
            scene.Tree.Add<BoxCollider2D>("size", new Vector2(0.6f, 3f), "isTrigger", true);
            scene.Tree.Add<Rigidbody2D>("bodyType", RigidbodyType2D.Kinematic);
            scene.Tree.Add<Tree>();

            // The player.
            playerObject.Add<Rigidbody2D>("bodyType", RigidbodyType2D.Dynamic, "constraints", RigidbodyConstraints2D.FreezeRotation);
            playerObject.Add<BoxCollider2D>("size", new Vector2(1, 1));
            // The first of two CollisionChecker components; this one goes to PlayerController as
            // collisionChecker, and the one added later goes to JumpController as groundChecker.
            var checker = playerObject.AddComponent<CollisionChecker>();
            // Its input, groundChecker and stackController references are filled in the wiring
            // block, not here.
            var jump = scene.Jump = playerObject.Add<JumpController>("minFreeFallHoldDuration", 0.15f,
                "maxStrongFallHoldDuration", 0.25f, "jumpVelocity", 8f, "extraJumpVelocity", Value(14f, 16f, 40),
                "flyVelocity", 0.1f, "minFlyAllowedVelocity", -20f, "maxFlyDuration", 1f, "minFreeFallVelocity", -1f,
                "maxFreeFallVelocity", 0f, "simpleFallMultiplayer", 1.5f, "softFallMultiplayer", 0.3f, "strongFallMultiplayer", 4f);
            var fear = playerObject.Add<FearController>("minTargetDistance", Value(0.5f), "maxTargetDistance", Value(1.5f), "safeHeight", 0.5f);
            // playerDefaultSize matches the 1 by 1 box collider added above.
            var player = scene.Player = playerObject.Add<PlayerController>("safeCollisionMargin", -0.25f, "collisionForce", 5f,
                "rotationForce", 3f, "collisionChecker", checker, "playerDefaultSize", new Vector2(1, 1));
            playerObject.Add<Freeable>();
            playerObject.Add<TransformResettable>();
            playerObject.Add<RigidBodyResettable>();
            var extraJump = playerObject.Add<ExtraJumpController>();
            // The ground checker comes after PlayerController, so a landing is judged before it counts as standing.
            var groundChecker = playerObject.AddComponent<CollisionChecker>();
            playerObject.Add<TrailRenderer>();
            // rectSize 1 by 1 again matches the player's collider.
            playerObject.Add<RectTrailRenderer>("rectSize", new Vector2(1, 1), "minTrailSpeed", 0.05f, "maxChangeAngle", 0.5f, "updateFrequency", 0.05f);
            // The tail sits at local x -0.5, the left edge of the 1 wide player.
            var tail = playerObject.transform.Child("Tail", -0.5f).Add<Animator>();
            // Eye names the child by the sign of x: -0.2 gives EyeLeft and 0.2 gives EyeRight;
            // their Animators are read back with GetComponent for PlayerAnimator.
            var eyes = new[] { Eye(playerObject, -0.2f), Eye(playerObject, 0.2f) };
            var playerAnimator = playerObject.Add<PlayerAnimator>("tailAnimator", tail,
                "eyeAnimators", new[] { eyes[0].GetComponent<Animator>(), eyes[1].GetComponent<Animator>() });

            // The tower.
            var tower = Top("Tower");
            // The tower object carries the stack, its freezers, the stack-up checks, the spawner
            // and the currency manager, and all of them read each other through later Set calls.
            var stack = scene.Stack = tower.Add<StackController>("activeStonesLimit", 8);
            // Only the strong freezer is kept; it is the one passed to StackController as
            // stoneFreezer, while the weak freezer gets no reference.
            var freezer = tower.Add<StrongStoneFreezer>();
            tower.Add<WeakStoneFreezer>();
            // centerX 0 here matches PerfectStackUpController and SpawnController, all at the
            // ground's middle x.
            var stackUp = tower.Add<StackUpController>("centerX", 0f, "stackUpMarginController", Value(0.3f, 0.15f, 40),
                "prevStackUpMarginController", Value(0.3f));
            var depth = tower.Add<StackDepthController>("minDepth", 0f, "maxDepth", 1f, "dDepth", 0.1f);
            var perfect = tower.Add<PerfectStackUpController>("centerX", 0f, "maxCheckDistance", 3f, "maxPlayerVelocity", 2f,
                "perfectStackUpMargin", Value(1f, 0.4f, 40));
            var jumpOver = tower.Add<JumpOverController>("jumpOverPointX", 0.5f);
            var destroyer = tower.Add<StoneDestroyer>("damageStonesLimit", 2);
            var spawn = scene.Spawn = tower.Add<SpawnController>("centerX", 0f, "leftBound", Value(-3f, -4f, 10),
                "rightBound", Value(3f, 4f, 10), "numOfExtraStones", 3, "numOfStandardStones", 2,
                "extraStoneSpawnInterval", 0.4f, "speedStoneSpawnInterval", 0.1f);
            var customConfig = tower.Add<SpawnerCustomConfig>();
            // The same child object is stored in GameScene and handed to ObstacleWarning; that
            // component is not kept in a variable, so its spawn reference is set later via
            // GetComponent.
            scene.Warning = tower.transform.Child("ObstacleWarning");
            tower.Add<ObstacleWarning>("obstacleWarning", scene.Warning);
            var currency = tower.Add<CurrencyManager>("offsetHeight", 0.3f, "positionRatioController", Range(Value(0.2f), Value(0.8f)));
            // One provider, under its own child, serves the Stones, FragileStones and ExtraStones
            // containers.
            var provider = tower.transform.Child("SpriteCollections").Add<SpriteCollectionProvider>("collections", collections);

            // The camera.
            var cameraObject = Top("Camera", 0, 2, -10);
            var camera = scene.Camera = cameraObject.Add<Camera>();
            // Orthographic size 6 shows 6 units above and below the centre, so at camera y 2 the
            // view spans y -4 to 8; the zoomer's first value is also 6.
            camera.orthographicSize = 6;
            // The only follow target is the player's transform.
            var follower = scene.Follower = cameraObject.Add<Follower>("targets", new List<Transform> { playerObject.transform },
                "minFollowDistance", 0.05f, "distanceRatio", 0.1f, "isPlayerCamera", true, "ConstrainTop", true, "Top", 3f);
            cameraObject.Add<AdjustableCamera>();
            var zoomer = scene.Zoomer = cameraObject.Add<Zoomer>("zoom", Value(6f, 8f, 10), "strongFallFactor", 1.2f,
                "extraJumpFactor", 1.5f, "zoomSpeed", 0.1f);
            // An empty top-level object used as StackCamera's stack height indicator.
            var stackTop = Top("StackTop");
            var stackCamera = cameraObject.Add<StackCamera>("stackHeightIndicator", stackTop.transform, "minStrongFallHeight", 2f,
                "stackController", stack, "stackHeightController", height,
                "playerController", player, "jumpController", jump, "follower", follower);
            cameraObject.Add<SkyColorController>("theCamera", camera);
            // spawnArea Rect(-3, -5, 6, 10) spans x -3 to 3 and y -5 to 5; the camera's transform
            // is the star target.
            scene.Stars = cameraObject.Add<StarSpawner>("numOfStars", 5, "spawnInterval", 0.5f, "scale", Floats(0.5f, 1f),
                "showDuration", Floats(1f, 2f), "spawnArea", new Rect(-3, -5, 6, 10), "minSpawnHeight", 6f,
                "spawnOffset", 2f, "template", starPrefab, "target", cameraObject.transform);
            // The HUD canvas is the only canvas ScreenshotMaker receives.
            var hud = Top("Hud").Add<Canvas>();
            cameraObject.Add<ScreenshotMaker>("theCamera", camera, "planeDistance", 5f, "canvases", new[] { hud });
            cameraObject.Add<DeviceDisplay>();
            // The fade sprite is a child of the camera at local z 1, so it moves with the view.
            var fadeObject = cameraObject.transform.Child("Fade", 0, 0, 1);
            scene.Fade = fadeObject.Add<SpriteRenderer>();
            // Alpha 0 makes the fade fully transparent at start; maxFadeAlpha caps the
            // FadeController at half opacity.
            scene.Fade.color = new Color(0, 0, 0, 0);
            var fade = fadeObject.Add<FadeController>("maxFadeAlpha", 0.5f, "fadeInStep", 0.05f, "fadeOutStep", 0.05f);
            // Both shrouds are created through Top, so they join the ordered top-level list like
            // the others.
            var shrouds = scene.Shrouds = new[] { ShroudObject(Top("ShroudLeft")), ShroudObject(Top("ShroudRight")) };
            var shroudController = cameraObject.Add<ShroudController>("left", shrouds[0], "right", shrouds[1], "target", camera);

            // The tutorial, its circles and texts.
            var tutorialObject = Top("Tutorial");
            scene.Tutorial = tutorialObject.Add<Animator>();
            var tt = tutorialObject.transform;
            // The new soft-fall text is passed as a root object rather than as a TextMesh like the
            // other texts.
            var softFallRoot = tt.Child("SoftFallTextNew");
            var tutorial = tutorialObject.Add<TutorialController>("textOffset", new Vector3(0, 1, 0),
                "continueTextOffset", new Vector3(0, 1, 0), "circleBound", Value(2.5f),
                "strongFallCircle", tt.Child("StrongFallCircle").Add<SpriteRenderer>(), "strongFallText", tt.Child("StrongFallText").Add<TextMesh>(),
                "softFallCircle", tt.Child("SoftFallCircle").Add<SpriteRenderer>(), "softFallText", tt.Child("SoftFallText").Add<TextMesh>(),
                "softFallTextNewRoot", softFallRoot,
                "strongFallForbiddenCircle", tt.Child("StrongFallForbiddenCircle").Add<SpriteRenderer>(),
                "strongFallForbiddenText", tt.Child("StrongFallForbiddenText").Add<TextMesh>(),
                "continueCircle", tt.Child("ContinueCircle").Add<SpriteRenderer>(), "continueText", tt.Child("ContinueText").Add<TextMesh>(),
                "fadeController", fade, "jumpController", jump, "spawnController", spawn,
                "playerController", player, "stackController", stack);

            // The markers above the tower.
            var marker = Top("HighscoreMarker");
            scene.HighscoreMarker = marker.transform;
            // The marker uses the same stone prefab as the stones in the tower.
            var highscoreDisplay = marker.Add<HighscoreDisplay>("moveDuration", 0.5f, "stoneTemplate", stonePrefab,
                "stackHeightController", height);
            // Six pooled perfect stars, activated on start, for PerfectStackUpDisplay to take
            // from.
            var perfectStars = Top("PerfectStars").Add<PooledObjectContainer>("templates", new[] { perfectStarPrefab }, "poolSize", 6,
                "activateOnStart", true);
            var perfectDisplay = Top("PerfectStackUpDisplay").Add<PerfectStackUpDisplay>("stackController", stack,
                "container", perfectStars);

            // Effects.
            var effects = Top("Effects");
            // Both launchers use the same three offsets; the one array goes to all three fireworks
            // controllers.
            var launchers = new[] { Launcher(effects, "Launcher1", Effect("Firework1")), Launcher(effects, "Launcher2", Effect("Firework2")) };
            var perfectFireworks = effects.Add<PerfectFireworksController>("player", playerObject.transform, "fireworksLaunchers", launchers);
            var highScoreFireworks = effects.Add<HighScoreFireworksController>("player", playerObject.transform, "fireworksLaunchers", launchers);
            effects.Add<ExtraFireworksController>("player", playerObject.transform, "jumpController", jump, "fireworksLaunchers", launchers);
            effects.Add<PlayerHitController>("template", Effect("Hit"), "player", player);
            // The smoke effect is listed for the three falling states only.
            effects.Add<PlayerLandingController>("template", Effect("Smoke"), "delay", 0.05f, "player", player,
                "allowedLandingTypes", new[] { JumpController.StateEnum.SimpleFalling, JumpController.StateEnum.SoftFalling, JumpController.StateEnum.StrongFalling });
            effects.Add<CurrencyFlash>("template", Effect("Flash"), "delay", 0.1f, "offset", new Vector3(0, 0.3f, 0), "currencyManager", currency);

            // Containers and spawners.
            var stones = StoneContainer(tower, "Stones", stonePrefab, provider, cameraObject.transform);
            var fragiles = StoneContainer(tower, "FragileStones", fragilePrefab, provider, cameraObject.transform);
            var extras = StoneContainer(tower, "ExtraStones", stonePrefab, provider, cameraObject.transform);
            // Pool sizes: four spiky stones, four balls and ten coins.
            var spikies = Pooled(tower.transform, "SpikyStones", spikyPrefab, 4);
            var balls = Pooled(tower.transform, "Balls", ballPrefab, 4);
            var coins = Pooled(tower.transform, "Coins", coinPrefab, 10);
            var sp = tower.transform.Child("Spawners").transform;
            var stoneScaler = sp.Child("StoneScaler").Add<FreeRatioScaler>("minScaleXController", Value(1f, 0.8f, 30),
                "maxScaleXController", Value(1.1f, 0.9f, 30), "minScaleYController", Value(1f), "maxScaleYController", Value(1f),
                "stackController", stack);
            var ballScaler = sp.Child("BallScaler").Add<RatioHoldingScaler>("minScaleController", Value(0.8f),
                "maxScaleController", Value(1.2f), "stackController", stack);
            // Spiky stones are scaled by the ball scaler or the stone scaler, each with
            // probability 1.
            var spikyScaler = sp.Child("SpikyScaler").Add<CompoundScaler>("scalers", new[]
            {
                new ScalerEntry { probability = 1, scaler = ballScaler },
                new ScalerEntry { probability = 1, scaler = stoneScaler }
            });
            // The start spawner's speed keys give 3 from index 0 for both minimum and maximum, and
            // it uses no scaler.
            var startSpawner = sp.Child("Start").Add<SimpleSpawner>("spawner", Config(stones, stack, null, 0.5f, new[] { 0, 3f }, new[] { 0, 3f }));
            // Minimum speed keys are 2.5 at index 0, 3 at 5 and 4 at 30; maximum keys are 3, 3.5
            // and 4.5 at the same indices, each 0.5 higher.
            var defaultStones = sp.Child("DefaultStones").Add<SimpleSpawner>("spawner", Config(stones, stack, stoneScaler, 0.5f,
                new[] { 0, 2.5f, 5, 3f, 30, 4f }, new[] { 0, 3f, 5, 3.5f, 30, 4.5f }));
            var continueSpawner = sp.Child("Continue").Add<SimpleSpawner>("spawner", Config(stones, stack, null, 0.5f, new[] { 0, 1f }, new[] { 0, 1f }));
            // The left and right configs differ only in leftToRightRatio, 1 and 0; both use the
            // extras container and speed 4.
            var extraSpawner = sp.Child("Extra").Add<ExtraSpawner>(
                "leftSpawnerConfig", Config(extras, stack, null, 1f, new[] { 0, 4f }, new[] { 0, 4f }),
                "rightSpawnerConfig", Config(extras, stack, null, 0f, new[] { 0, 4f }, new[] { 0, 4f }));
            // With intervals 2, 3 and 3, slow stones may come at most every third index, and spiky
            // stones and balls at most every fourth.
            var slowStones = Group<SimpleGroupSpawner>(sp, "SlowStones", 2, "spawner", Config(fragiles, stack, null, 0.5f, new[] { 0, 1.5f }, new[] { 0, 2f }));
            var spikyStones = Group<SimpleGroupSpawner>(sp, "SpikyStones", 3, "spawner", Config(spikies, stack, spikyScaler, 0.5f, new[] { 0, 2.5f }, new[] { 0, 3.5f }));
            var ballStones = Group<SimpleGroupSpawner>(sp, "Balls", 3, "spawner", Config(balls, stack, ballScaler, 0.5f, new[] { 0, 3f }, new[] { 0, 4f }));
            // The later Set replaces the probability that Group set: 0 at index 0, 0.3 at index 1
            // and 0.5 at index 30.
            var hazards = Group<UniformGroupSpawner>(sp, "Obstacles", 1, "spawners", new GroupSpawner[] { slowStones, spikyStones, ballStones })
                .Set("spawnProbability", Keys(0, 0f, 1, 0.3f, 30, 0.5f));
            // Interval 0 and probability 1 from index 0; default stones are the main spawner and
            // the obstacle group is optional.
            var objectSpawner = Group<DominantGroupSpawner>(sp, "Objects", 0, "mainSpawner", defaultStones,
                "optionalSpawners", new GroupSpawner[] { hazards }).Set("spawnProbability", Keys(0, 1f));

            // The root is created after every top-level object; SetParent with false keeps each
            // local position, and a new root sits at the origin, so world positions stay the same.
            var root = scene.Root = new GameObject("Game");
            foreach (var top in tops)
            {
                top.transform.SetParent(root.transform, false);
            }

            // The root's controllers come last in the hierarchy, per the ordering rule stated with
            // Top.
            var gameplay = scene.Gameplay = root.Add<GameplayController>();
            var gameState = root.Add<GameStateController>();
            var pause = root.Add<PauseController>();
            var endGame = scene.EndGame = root.Add<EndGameController>("minDuration", 0.5f, "minIdleDuration", 2f);
            var time = root.Add<TimeController>("minTimeScale", 0.3f, "slowDownStep", 0.05f, "speedUpStep", 0.05f);
            var customizer = scene.Customizer = root.Add<GameCustomizer>();
            var speedStart = root.Add<SpeedStart>();
            // The clip only carries a name.
            root.Add<MusicController>("gameMusic", new AudioClip { name = "StackEyesTheme" });

            // Wiring, as the scene's inspector references hold it.
            gameplay.Set("endGameController", endGame).Set("stackHeightController", height).Set("stackUpController", stackUp)
                .Set("spawnController", spawn).Set("scoreController", score).Set("jumpOverController", jumpOver)
                .Set("playerController", player).Set("jumpController", jump).Set("timeController", time)
                .Set("tutorialController", tutorial).Set("speedStart", speedStart);
            gameState.Set("inputController", input).Set("pauseController", pause).Set("gameplayController", gameplay)
                .Set("gameCustomizer", customizer);
            endGame.Set("input", input).Set("gameplayController", gameplay).Set("player", playerObject.transform)
                .Set("gameCustomizer", customizer);
            // SpeedStart reaches the game through GameStateController, not GameplayController.
            speedStart.Set("score", score).Set("speedStartButton", button).Set("game", gameState);
            height.Set("stackController", stack).Set("stackUpController", stackUp);
            groundShaker.Set("shaker", groundVisual.transform).Set("jumpController", jump).Set("stackHeightController", height);
            // groundChecker is the second CollisionChecker, added after PlayerController.
            jump.Set("input", input).Set("groundChecker", groundChecker).Set("stackController", stack);
            fear.Set("spawnController", spawn).Set("stackController", stack).Set("stackUpController", stackUp);
            extraJump.Set("jumpController", jump).Set("scoreController", score);
            playerAnimator.Set("fearController", fear).Set("jumpController", jump).Set("playerController", player);
            // Both eyes get the same three references.
            foreach (var eye in eyes)
            {
                eye.Set("playerController", player).Set("spawnController", spawn).Set("stackUpController", stackUp);
            }

            stack.Set("spawnController", spawn).Set("stoneFreezer", freezer);
            stackUp.Set("playerController", player).Set("stackController", stack);
            perfect.Set("stackController", stack).Set("playerController", player).Set("stackHeight", height).Set("game", gameplay);
            jumpOver.Set("spawnController", spawn);
            destroyer.Set("playerController", player).Set("stackUpController", stackUp).Set("stackController", stack);
            // SpawnController gets all four top spawners and the height, depth, player, stack and
            // jump controllers.
            spawn.Set("objectSpawner", objectSpawner).Set("startSpawner", startSpawner).Set("continueSpawner", continueSpawner)
                .Set("extraSpawner", extraSpawner).Set("heightController", height).Set("depthController", depth)
                .Set("playerController", player).Set("stackController", stack).Set("jumpController", jump);
            // SpawnerCustomConfig reaches every spawner by reference, plus the camera's zoomer.
            customConfig.Set("defaultStonesSpawner", defaultStones).Set("continueSpawner", continueSpawner)
                .Set("extraSpawner", extraSpawner).Set("obstaclesSpawner", hazards).Set("slowStonesSpawner", slowStones)
                .Set("spikyStonesSpawner", spikyStones).Set("ballSpawner", ballStones).Set("spawnController", spawn)
                .Set("zoomer", zoomer);
            tower.GetComponent<ObstacleWarning>().Set("spawnController", spawn);
            currency.Set("container", coins).Set("stackController", stack).Set("spawnController", spawn).Set("playerController", player);
            shroudController.Set("jumpController", jump).Set("stackHeight", height).Set("gameplay", gameplay);
            stackCamera.Set("gameplayController", gameplay);
            tutorial.Set("timeController", time);
            highscoreDisplay.Set("scoreController", score);
            perfectDisplay.Set("scoreController", score);
            perfectFireworks.Set("gameplayController", gameplay);
            highScoreFireworks.Set("scoreController", score);

            // Activation follows every Set call, so no wired reference is still unset when the
            // scene is activated.
            Engine.ActivateScene();
            return scene;
        }

        /// <summary>
        /// CubeA stays at the origin and CubeB is moved to y -2; the array keeps the A, B order
        /// that State prints.
        /// </summary>
        public static Transform[] BuildBasics()
        {
            Engine.BeginScene();
            var cubes = new[] { new GameObject("CubeA").transform, new GameObject("CubeB").transform };
            cubes[1].position = new Vector3(0, -2, 0);
            new GameObject("Basics").Add<Basics>("cubeA", cubes[0], "cubeB", cubes[1]);
            Engine.ActivateScene();
            return cubes;
        }

        /// <summary>
        /// A single target transform, driven by the Sequences component.
        /// </summary>
        public static Transform[] BuildSequences()
        {
            Engine.BeginScene();
            var target = new GameObject("Target").transform;
            new GameObject("Sequences").Add<Sequences>("target", target);
            Engine.ActivateScene();
            return new[] { target };
        }

        private static Sprite Blank()
        {
            return new Sprite();
        }

        /// <summary>
        /// Fills count slots with new blank sprites, so no sprite is shared between collections.
        /// </summary>
        private static SpriteCollection Collection(int count)
        {
            var sprites = new Sprite[count];
            for (var i = 0; i < count; i++)
            {
                sprites[i] = Blank();
            }

            return new SpriteCollection { Sprites = sprites };
        }

        /// <summary>
        /// build runs before MakePrefab, so the prefab already has its components when it is
        /// registered.
        /// </summary>
        private static GameObject Prefab(string name, System.Action<GameObject> build)
        {
            var prefab = new GameObject(name);
            build(prefab);
            Engine.MakePrefab(prefab);
            return prefab;
        }

        /// <summary>
        /// FragileStone is added last, after the components every stone has.
        /// </summary>
        private static GameObject StonePrefab(string name, bool fragile)
        {
            return Prefab(name, go =>
            {
                go.Add<Rigidbody2D>("bodyType", RigidbodyType2D.Kinematic, "constraints", RigidbodyConstraints2D.FreezeRotation);
                go.Add<BoxCollider2D>("size", new Vector2(StoneWidth, StoneHeight));
                go.Add<SpriteRenderer>();
                // Stones shine once stacked perfectly or as extras.
                go.Add<StoneShine>("enabled", false, "interval", Floats(1f, 3f), "duration", Floats(0.5f, 1f), "offset", 6f,
                    "shine", go.transform.Child("Shine").Add<Star>(), "positions", new[] { new Vector3(-0.5f, 0.2f, 0), new Vector3(0.5f, -0.1f, 0) });
                // Damage limits: 3 for a plain stone, 2 once stacked perfectly or as an extra.
                go.Add<Stone>("maxDamageLevel", 3, "maxPerfectDamageLevel", 2, "maxExtraDamageLevel", 2);
                go.Add<RandomSpriteCollectionInitializer>();
                go.Add<RigidBodyResettable>();
                go.Add<TrailRenderer>();
                go.Add<AxisTrailRenderer>("axis", Vector3.right, "ignoreDirection", true, "minTrailSpeed", 0.02f, "errorTolerance", 0.1f);
                if (fragile)
                {
                    // The crashed box is 0.3 tall centred at y -0.15, so it covers y -0.3 to 0,
                    // the lower half of the 0.6 tall stone.
                    go.Add<FragileStone>("crashedColliderOffset", new Vector2(0, -0.15f), "crashedColliderSize", new Vector2(StoneWidth, 0.3f));
                }
            });
        }

        /// <summary>
        /// Balls get a circle of radius 0.4, 0.8 across; other obstacles get a 1.2 by 0.6 box,
        /// narrower than a 1.6 wide stone.
        /// </summary>
        private static GameObject ObstaclePrefab(string name, Obstacle.TypeEnum type)
        {
            return Prefab(name, go =>
            {
                go.Add<Rigidbody2D>("bodyType", RigidbodyType2D.Kinematic, "constraints", RigidbodyConstraints2D.FreezeRotation);
                if (type == Obstacle.TypeEnum.Ball)
                {
                    go.Add<CircleCollider2D>("radius", 0.4f);
                }
                else
                {
                    go.Add<BoxCollider2D>("size", new Vector2(1.2f, 0.6f));
                }

                go.Add<SpriteRenderer>();
                go.Add<Movable>("reversible", false);
                go.Add<Obstacle>("type", type);
                go.Add<TransformResettable>();
                go.Add<RigidBodyResettable>();
            });
        }

        /// <summary>
        /// A dynamic body with FreezeAll keeps the coin in place, and its trigger circle of radius
        /// 0.2 detects overlaps without pushing.
        /// </summary>
        private static GameObject CoinPrefab()
        {
            return Prefab("Coin", go =>
            {
                go.Add<Rigidbody2D>("bodyType", RigidbodyType2D.Dynamic, "constraints", RigidbodyConstraints2D.FreezeAll);
                go.Add<CircleCollider2D>("radius", 0.2f, "isTrigger", true);
                go.Add<Animator>();
                go.Add<SpriteRenderer>();
                go.Add<CurrencyController>("maxCollidingObjectsCount", 3);
                go.Add<RigidBodyResettable>();
            });
        }

        /// <summary>
        /// The eye's center equals its local position (x, 0.2, -0.1); its z -0.1 puts it just in
        /// front of the player's body.
        /// </summary>
        private static EyeTracker Eye(GameObject player, float x)
        {
            var eye = player.transform.Child(x < 0 ? "EyeLeft" : "EyeRight", x, 0.2f, -0.1f);
            eye.Add<Animator>();
            eye.Add<SpriteRenderer>();
            return eye.Add<EyeTracker>("center", new Vector3(x, 0.2f, -0.1f), "minRadius", 0.02f, "maxRadius", 0.1f,
                "minTargetDistance", 0.5f, "maxTargetDistance", 6f, "velocity", 0.02f);
        }

        /// <summary>
        /// Each shroud moves 3 units over 1.5 seconds.
        /// </summary>
        private static Shroud ShroudObject(GameObject shroud)
        {
            shroud.Add<SpriteRenderer>();
            return shroud.Add<Shroud>("moveDistance", 3f, "moveDuration", 1.5f);
        }

        /// <summary>
        /// Each launcher fires at three offsets above the player, with delay 0.2 and interval 0.15.
        /// </summary>
        private static FireworksLauncher Launcher(GameObject effects, string name, GameObject template)
        {
            return effects.transform.Child(name).Add<FireworksLauncher>("template", template, "delay", 0.2f, "interval", 0.15f,
                "offsets", new[] { new Vector3(-1, 1, 0), new Vector3(1, 1.5f, 0), new Vector3(0, 2, 0) });
        }

        /// <summary>
        /// One container per call, with the given template as its only one.
        /// </summary>
        private static ListStoneContainer StoneContainer(GameObject tower, string name, GameObject template,
            SpriteCollectionProvider provider, Transform shineTarget)
        {
            return tower.transform.Child(name).Add<ListStoneContainer>("templates", new[] { template }, "provider", provider,
                "shineTarget", shineTarget);
        }

        /// <summary>
        /// A pool under parent holding size copies of one template.
        /// </summary>
        private static PooledObjectContainer Pooled(Transform parent, string name, GameObject template, int size)
        {
            return parent.Child(name).Add<PooledObjectContainer>("templates", new[] { template }, "poolSize", size);
        }

        /// <summary>
        /// Speeds as keyframe pairs of index and value; each range holds its own copy, as the inspector does.
        /// </summary>
        private static SpawnerConfig Config(ObjectContainer container, StackController stack, ItemScaler scaler,
            float leftToRightRatio, float[] minSpeed, float[] maxSpeed)
        {
            // extraHeightRange is 0 at index 0 at both ends; scaler may be null, as the start,
            // continue, extra and slow-stone spawners pass.
            return new SpawnerConfig().Set("leftToRightRatio", leftToRightRatio)
                .Set("minHeightSpeedRange", Range(Keys(minSpeed), Keys(maxSpeed)))
                .Set("maxHeightSpeedRange", Range(Keys(minSpeed), Keys(maxSpeed)))
                .Set("extraHeightRange", Range(Keys(0, 0f), Keys(0, 0f))).Set("container", container)
                .Set("stackController", stack).Set("itemScaler", scaler);
        }

        /// <summary>
        /// A group spawner that may spawn from its first hard index on, at most every interval + 1 indices.
        /// </summary>
        private static T Group<T>(Transform parent, string name, float interval, params object[] fields) where T : GroupSpawner
        {
            // Sets a default spawn probability of 0 at index 0 and 1 from index 1; a caller's
            // later Set replaces it.
            return parent.Child(name).Add<T>(fields).Set("spawnInterval", Keys(0, interval))
                .Set("spawnProbability", Keys(0, 0f, 1, 1f));
        }
    }
}
