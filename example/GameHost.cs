// The host: what the Unity editor holds for the game (its assets, prefabs and scenes), built in code.
// Art is a blank placeholder: materials without textures, clips without sound, objects without meshes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Everything the game needs is made here in code: BuildAssets fills the static fields below, Start
/// registers one builder method per scene, and Click, Press and WalkTo let a caller drive the
/// running game.
/// </summary>
public static class GameHost
{
    /// <summary>
    /// Set only by BuildAssets, from Character with npc false; Managers hands it to the
    /// PlayerManager, so no scene that calls Managers may load before BuildAssets has run.
    /// </summary>
    public static GameObject PlayerPrefab { get; private set; }
    /// <summary>
    /// Each one's sceneName is both the key Start registers its scene under and the name
    /// StateManager loads when it picks that minigame.
    /// </summary>
    static Minigame Brawl, Course;
    /// <summary>
    /// Prefab transforms made once in BuildAssets and shared by every fighter, spawner and scene
    /// that uses them.
    /// </summary>
    static Transform fistPose, hitParticles, crate, ball;
    static ColorPalette palette;
    static CreditsObject credits;
    static InputActionAsset controls;
    /// <summary>
    /// Four materials named "Player 1" to "Player 4"; every fighter body starts with the first, and
    /// each PlayerController gets the whole list.
    /// </summary>
    static List<Material> playerMaterials;
    /// <summary>
    /// Made once in BuildAssets; run to grab go to every ActiveRagdoll, taunt only to player
    /// characters, and the three bat animations to the bat in the Brawl scene.
    /// </summary>
    static HandAnimation idle, run, jump, raiseArms, punch, block, grab, taunt, batIdle, batAttack, batThrow;

    /// <summary>A fresh start of the game: the assets, prefabs and scenes, then the main menu.</summary>
    public static void Start()
    {
        Host.Reset();
        // BuildAssets has to come before the AddScene calls below, since Brawl and Course are null
        // until it runs and their sceneName is read here.
        BuildAssets();
        // Each scene is registered as the method that builds its objects, under the name
        // StateManager loads it by.
        Host.AddScene("MainMenu", MainMenu);
        Host.AddScene("Options", Options);
        Host.AddScene("Credits", Credits);
        Host.AddScene("PregameLobby", PregameLobby);
        Host.AddScene(Brawl.sceneName, BrawlScene);
        Host.AddScene(Course.sceneName, CourseScene);
        // Loading MainMenu first is what builds the Managers object, which Program reads straight
        // after Start returns.
        SceneManager.LoadScene("MainMenu");
        Host.Run(0.02f);
    }

    /// <summary>
    /// The active scene's name, such as "Brawl" once that minigame has loaded.
    /// </summary>
    public static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>Clicks a menu button by its name.</summary>
    public static void Click(string button)
    {
        // MenuButtons names each button after its label, so "Main menu" finds that button; a name
        // with no active object makes Find return null and this line throw.
        GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
        // The 0.04 run after the click lets a scene change it starts take place before the caller
        // reads Scene.
        Host.Run(0.04f);
    }

    /// <summary>Presses and releases a gamepad button.</summary>
    public static void Press(InputDevice pad, string button)
    {
        // Both values are set with no run in between, so one call is a single press and release.
        Host.Set(pad, button, 1f);
        Host.Set(pad, button, 0f);
    }

    /// <summary>Walks a character with its pad's stick until its hips are within reach of a point.</summary>
    public static void WalkTo(InputDevice pad, PlayerController player, Vector3 target, float reach = 1.1f)
    {
        // At most 200 steps of 0.04, so about 8 seconds of walking; distance is measured flat, so
        // hips about 1 above the floor still count as in reach of a point on it.
        for (int i = 0; i < 200 && Flat(target - player.Position).magnitude > reach; i++)
        {
            // The flat direction is normalized, so the stick is pushed fully: a target 3 away
            // along x gives d of (1, 0, 0) and a stick of (1, 0), with world z mapped to stick y.
            Vector3 d = Flat(target - player.Position).normalized;
            Host.Set(pad, "leftStick", new Vector2(d.x, d.z));
            Host.Run(0.04f);
        }
        // The stick is zeroed even when the loop ends out of reach after 200 steps, and the 0.6
        // that follows runs with no input.
        Host.Set(pad, "leftStick", Vector2.zero);
        Host.Run(0.6f);
    }

    /// <summary>
    /// Drops the height so only the ground-plane offset counts.
    /// </summary>
    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

    #region assets
    static void BuildAssets()
    {
        // The input actions are read from Controls.inputactions next to the program; if the file
        // is missing, File.ReadAllText throws and nothing else is built.
        controls = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Controls.inputactions")));
        playerMaterials = Enumerable.Range(1, 4).Select(i => new Material("Player " + i)).ToList();
        palette = ScriptableObject.CreateInstance<ColorPalette>();
        // The palette holds five colors and is given to the Brawl spawner and the Course
        // decoration.
        palette.colors = new List<Color> { Color.white, new Color(0.8f, 0.8f, 0.8f), Color.red, Color.green, Color.blue };
        credits = ScriptableObject.CreateInstance<CreditsObject>();
        credits.AssetName = "Party Theme";
        credits.Artist = "A. Composer";
        credits.URL = "https://example.org/party-theme";
        // Brawl gets knockoutKills false and Course true; Program prints this flag for whichever
        // minigame is drawn.
        Brawl = MakeMinigame("Brawl", false);
        Course = MakeMinigame("Course", true);

        // Part takes the hand's target, the part's duration and the hand's speed; the bool given
        // to Anim is canBeCanceledByBuffer, true for idle, run, raise arms, block and bat idle.
        idle = Anim("Idle", true, Part(new Vector3(0.3f, 0.1f, 0.15f), 0.5f, 60));
        run = Anim("Run", true, Part(new Vector3(0.3f, 0.1f, 0.35f), 0.25f, 100), Part(new Vector3(0.3f, 0.1f, -0.05f), 0.25f, 100));
        jump = Anim("Jump", false, Part(new Vector3(0.35f, 0.6f, 0), 0.6f, 60));
        raiseArms = Anim("RaiseArms", true, Part(new Vector3(0.3f, 0.8f, 0.05f), 0.5f, 60));
        taunt = Anim("Taunt", false, Part(new Vector3(0.3f, 0.9f, 0.2f), 0.8f, 60));
        // Part sets only target, duration and speed, so the fist, trail, damage and knockback
        // flags and amounts are set on the returned object afterwards.
        HandAnimationPart strike = Part(new Vector3(0.12f, 0.2f, 1f), 0.25f, 150);
        strike.fist = strike.trail = strike.doDamage = strike.doKnockback = true;
        strike.knockback = 3;
        strike.upKnockback = 0;
        // Punch is the 0.25 s strike reaching 1 forward, then a 0.25 s part back to the idle
        // target of (0.3, 0.1, 0.15).
        punch = Anim("Punch", false, strike, Part(new Vector3(0.3f, 0.1f, 0.15f), 0.25f, 150));
        HandAnimationPart guard = Part(new Vector3(0.15f, 0.45f, 0.35f), 0.5f, 60);
        guard.fist = true;
        block = Anim("Block", true, guard);
        // Reaches 0.9 forward for 0.8 s with autoTarget on and an ATTargetRange of 1.5; it is the
        // only part here with doGrab set.
        HandAnimationPart reach = Part(new Vector3(0.2f, 0.2f, 0.9f), 0.8f, 80);
        reach.doGrab = reach.autoTarget = true;
        reach.ATTargetRange = 1.5f;
        grab = Anim("Grab", false, reach);

        HandAnimationPart hold = Part(new Vector3(0.3f, 0.1f, 0.3f), 0.5f, 40);
        // The weapon target here equals the hand target, while the swing below sends the weapon
        // further out, to 1.4 forward.
        hold.weaponTarget = new Vector3(0.3f, 0.1f, 0.3f);
        hold.weaponSpeed = 40;
        batIdle = Anim("BatIdle", true, hold);
        HandAnimationPart swing = Part(new Vector3(0.2f, 0.3f, 0.5f), 0.3f, 150);
        swing.weaponTarget = new Vector3(0.1f, 0.1f, 1.4f);
        swing.doDamage = swing.doKnockback = true;
        swing.damage = 20;
        swing.knockback = 3;
        swing.upKnockback = 0;
        batAttack = Anim("BatAttack", false, swing);
        // The throw is a 0.2 s wind-up back to z -0.2 and then this release part, with
        // releaseGrabAtEnd set and a throw toward (0, 0.5, 6) at speed 12.
        HandAnimationPart release = Part(new Vector3(0.2f, 0.4f, 0.8f), 0.2f, 150);
        release.releaseGrabAtEnd = true;
        release.projectileDamage = 30;
        release.projectileKnockback = 3;
        release.throwTowards = new Vector3(0, 0.5f, 6);
        release.throwSpeed = 12;
        batThrow = Anim("BatThrow", false, Part(new Vector3(0.3f, 0.6f, -0.2f), 0.2f, 100), release);

        // The fist pose has a Fingers child turned 80 degrees about x, while each hand's own
        // Fingers child is left unrotated.
        fistPose = Prefab("FistPose").transform;
        Make("Fingers", fistPose).transform.localRotation = Quaternion.Euler(80, 0, 0);
        hitParticles = Prefab("HitParticles").transform;
        // Utility.SpawnHitParticles instantiates this prefab and sets its ParticleSystemRenderer's
        // material, so the renderer must be on it or that call throws.
        hitParticles.gameObject.AddComponent<ParticleSystem>();
        hitParticles.gameObject.AddComponent<ParticleSystemRenderer>();
        // Crate and ball are the two prefabs both Brawl spawners draw from.
        crate = Prefab("Crate").transform;
        crate.gameObject.AddComponent<BoxCollider>();
        crate.gameObject.AddComponent<MeshRenderer>().material = new Material("Crate");
        ball = Prefab("Ball").transform;
        ball.gameObject.AddComponent<SphereCollider>();
        ball.gameObject.AddComponent<MeshRenderer>().material = new Material("Ball");
        // Built last, because Character reads fistPose, hitParticles, controls, playerMaterials
        // and the hand animations, which would still be null before this point.
        PlayerPrefab = Character(Prefab("Player"), false);
    }

    static Minigame MakeMinigame(string scene, bool knockoutKills)
    {
        Minigame game = ScriptableObject.CreateInstance<Minigame>();
        // The asset name and the scene name are the same string, so "Brawl" is both.
        game.name = game.sceneName = scene;
        game.knockoutKills = knockoutKills;
        return game;
    }

    static HandAnimation Anim(string name, bool cancelable, params HandAnimationPart[] parts)
    {
        HandAnimation animation = ScriptableObject.CreateInstance<HandAnimation>();
        animation.name = name;
        animation.canBeCanceledByBuffer = cancelable;
        // ToList copies the parts into the animation's list in the order they were passed.
        animation.animationParts = parts.ToList();
        return animation;
    }

    /// <summary>
    /// Every other field of the part keeps its default until the caller sets it.
    /// </summary>
    static HandAnimationPart Part(Vector3 target, float duration, float speed) => new HandAnimationPart { target = target, duration = duration, speed = speed };

    /// <summary>
    /// Mono clip at 44100 samples per second; 0.5 seconds gives 22050 samples, and the cast drops
    /// any fraction of a sample.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    #endregion

    #region objects
    static GameObject Prefab(string name) => Host.Prefab(new GameObject(name));

    static GameObject Make(string name, Transform parent = null, Vector3 position = default, string layer = null)
    {
        var go = new GameObject(name);
        // worldPositionStays is false and localPosition is set next, so the position is always
        // relative to the parent, or to the world when there is none.
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        // A null layer name leaves the default layer in place.
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    static Rigidbody Body(GameObject go, float mass, float drag)
    {
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.drag = drag;
        return rb;
    }

    static GameObject Box(string name, Transform parent, Vector3 position, Vector3 scale, string layer = "LevelObject")
    {
        GameObject box = Make(name, parent, position, layer);
        // Scale is set after Make, so the given position is the box center: a 1-high floor at y
        // -0.5 has its top at 0.
        box.transform.localScale = scale;
        // Boxes default to the LevelObject layer, the only one in ActiveRagdoll.groundedCastLayer,
        // so floors, panels and obstacles are in the grounded cast's mask.
        box.AddComponent<BoxCollider>();
        box.AddComponent<MeshRenderer>().material = new Material(name);
        return box;
    }

    /// <summary>The ragdoll fighter. Joints are not solved by the stand-in, so head, hands and legs stand
    /// beside the hips under "Ragdoll" rather than under them.</summary>
    static GameObject Character(GameObject root, bool npc)
    {
        // NPC fighters go on the NPC layer and players on Player, and every part made below shares
        // that layer.
        string layer = npc ? "NPC" : "Player";
        root.tag = "Player";
        root.layer = LayerMask.NameToLayer(layer);
        Transform ragdoll = Make("Ragdoll", root.transform, default, layer).transform;
        // The hips sit 1 above the root with mass 200, far heavier than the head (3), hands (1)
        // and upper legs (5).
        GameObject hips = Make("GDR:Hips", ragdoll, new Vector3(0, 1, 0), layer);
        Body(hips, 200, 40);
        hips.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.6f, 0.3f);
        GameObject head = Make("GDR:Head", ragdoll, new Vector3(0, 1.6f, 0), layer);
        Body(head, 3, 40);
        head.AddComponent<SphereCollider>().radius = 0.15f;
        foreach (string side in new[] { "Right", "Left" })
        {
            // x mirrors each side: the right hand is placed at 0.35 and the left at -0.35, and
            // isLeft is true only for the left.
            float x = side == "Right" ? 1 : -1;
            GameObject hand = Make("GDR:" + side + "Hand", ragdoll, new Vector3(0.35f * x, 1.1f, 0), layer);
            Body(hand, 1, 20);
            CapsuleCollider capsule = hand.AddComponent<CapsuleCollider>();
            capsule.radius = 0.06f;
            capsule.height = 0.2f;
            hand.AddComponent<TrailRenderer>();
            Make("Fingers", hand.transform, new Vector3(0, 0, 0.05f), layer);
            HandController controller = hand.AddComponent<HandController>();
            controller.fistPosePrefab = fistPose;
            controller.isLeft = x < 0;
            controller.interactionRange = 1;
            controller.grabObjectPosition = new Vector3(0, 0, 0.08f);
            controller.grabObjectPullTime = 0.3f;

            // Leg and foot are chained under the upper leg, each 0.3 lower, so a foot ends at 0.7
            // - 0.3 - 0.3 = 0.1 above the root.
            GameObject upLeg = Make("GDR:" + side + "UpLeg", ragdoll, new Vector3(0.15f * x, 0.7f, 0), layer);
            Body(upLeg, 5, 40);
            upLeg.AddComponent<ConfigurableJoint>();
            GameObject leg = Make("GDR:" + side + "Leg", upLeg.transform, new Vector3(0, -0.3f, 0), layer);
            leg.AddComponent<ConfigurableJoint>();
            GameObject foot = Make("GDR:" + side + "Foot", leg.transform, new Vector3(0, -0.3f, 0), layer);
            foot.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.24f, 0.2f);
            GameObject dust = Make("FootParticles", foot.transform, default, layer);
            dust.AddComponent<ParticleSystem>();
            dust.AddComponent<ParticleSystemRenderer>();
            // The LegController is added last, once the leg, foot and foot particles beneath it
            // exist.
            upLeg.AddComponent<LegController>();
        }
        // Target holds an Animator and a second, bodiless set of UpLeg and Leg objects with the
        // same names as the ragdoll's.
        Transform target = Make("Target", root.transform).transform;
        target.gameObject.AddComponent<Animator>();
        foreach (string side in new[] { "Right", "Left" })
            Make("GDR:" + side + "Leg", Make("GDR:" + side + "UpLeg", target).transform);
        // Every player body starts on the first player material; each NPC gets a fresh material.
        Make("Body", root.transform).AddComponent<MeshRenderer>().material = npc ? new Material("NPC") : playerMaterials[0];

        // Only players get PlayerInput with the loaded controls and a PlayerController; NPCs get a
        // PrimitiveController at the end instead.
        if (!npc)
        {
            root.AddComponent<PlayerInput>().actions = controls;
            PlayerController player = root.AddComponent<PlayerController>();
            player.playerMaterials = playerMaterials;
            player.taunt1Animation = taunt;
        }
        ActiveRagdoll fighter = root.AddComponent<ActiveRagdoll>();
        fighter.groundedCastLayer = LayerMask.GetMask("LevelObject");
        fighter.runHandAnimation = run;
        fighter.jumpHandAnimation = jump;
        fighter.idleAnimation = idle;
        fighter.raiseArmsAnimation = raiseArms;
        fighter.punchAnimation = punch;
        fighter.blockAnimation = block;
        fighter.grabAnimation = grab;
        fighter.hitParticlePrefab = hitParticles;
        fighter.punchEffectMaterial = new Material("Punch effect");
        fighter.knockoutEffectMaterial = new Material("Knockout effect");
        // Each sound is its own AudioSource on the root, holding a 0.5 s clip named after the
        // sound.
        fighter.readySound = Sound(root, "Ready");
        fighter.throwSound = Sound(root, "Throw");
        fighter.hitSound = Sound(root, "Hit");
        fighter.jumpSound = Sound(root, "Jump");
        fighter.knockoutSound = Sound(root, "Knockout");
        fighter.grabSound = Sound(root, "Grab");
        // NPC control is added after ActiveRagdoll has been set up.
        if (npc) root.AddComponent<PrimitiveController>();
        return root;
    }

    static AudioSource Sound(GameObject go, string name)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = Clip(name, 0.5f);
        return source;
    }
    #endregion

    #region scenes
    static void Managers()
    {
        // Player, audio and state managers share this one object.
        GameObject managers = Make("Managers");
        PlayerManager players = managers.AddComponent<PlayerManager>();
        // Players join through the gamepad start button, the same binding the lobby uses.
        players.register = new InputAction("Register", "<Gamepad>/start");
        // PlayerPrefab must already exist here, which holds since Start builds assets before
        // loading MainMenu.
        players.playerPrefab = PlayerPrefab;
        AudioManager audio = managers.AddComponent<AudioManager>();
        audio.Source = managers.AddComponent<AudioSource>();
        // Three clips, named for the menu and two in-game tracks, of 10, 20 and 20 seconds.
        audio.musicClips = new[] { Clip("Menu theme", 10), Clip("Ingame track 1", 20), Clip("Ingame track 2", 20) };
        // StateManager.InitRandomMinigame draws from this list, so either minigame may follow the
        // lobby.
        managers.AddComponent<StateManager>().minigames = new List<Minigame> { Brawl, Course };
    }

    /// <summary>
    /// Each name must be one of the five keys below, or the lookup throws KeyNotFoundException; the
    /// Play button calls LoadPlay.
    /// </summary>
    static SceneSelects MenuButtons(params string[] names)
    {
        SceneSelects selects = Make("SceneSelects").AddComponent<SceneSelects>();
        var actions = new Dictionary<string, Action>
        {
            ["Play"] = selects.LoadPlay, ["Options"] = selects.LoadOptions, ["Credits"] = selects.LoadCredits,
            ["Quit"] = selects.Quit, ["Main menu"] = selects.LoadMainMenu
        };
        foreach (string name in names)
        {
            // The action is fetched into a local inside the loop, so each button's listener keeps
            // its own action.
            Action click = actions[name];
            // The button object is named after its label, which is how Click finds it.
            Make(name).AddComponent<Button>().onClick.AddListener(() => click());
        }
        return selects;
    }

    static void MainMenu()
    {
        // The persistent managers come with the first scene.
        if (PlayerManager.Instance == null) Managers();
        MenuButtons("Play", "Options", "Credits", "Quit");
    }

    static void Options()
    {
        MenuButtons("Main menu");
        // The slider runs up to 10, and every value change calls FireEvent on the VolumeSlider
        // beside it.
        Slider slider = Make("VolumeSlider").AddComponent<Slider>();
        slider.maxValue = 10;
        VolumeSlider volume = slider.gameObject.AddComponent<VolumeSlider>();
        volume.slider = slider;
        slider.onValueChanged.AddListener(value => volume.FireEvent());
    }

    static void Credits()
    {
        MenuButtons("Main menu");
        GameObject label = Make("CreditGrabber");
        // The grabber is given the credits asset and a Text on the same object, which Program
        // reads back after the scene loads.
        CreditGrabber grabber = label.AddComponent<CreditGrabber>();
        grabber.credits = credits;
        grabber.text = label.AddComponent<Text>();
    }

    static void Level(params Vector3[] spawnpoints)
    {
        // The camera sits 8 up and 8 back, tilted 40 degrees about x.
        GameObject camera = Make("Main Camera", null, new Vector3(0, 8, -8));
        camera.tag = "MainCamera";
        camera.transform.rotation = Quaternion.Euler(40, 0, 0);
        camera.AddComponent<CameraController>();
        Transform points = Make("Spawnpoints").transform;
        // Spawnpoints are children of one Spawnpoints object, in the order given.
        foreach (Vector3 p in spawnpoints) Make("Spawnpoint", points, p);
    }

    static void PregameLobby()
    {
        // Four spawnpoints, two at z 0 and two at z 3, matching the four player boxes below.
        Level(new Vector3(-2, 0, 0), new Vector3(2, 0, 0), new Vector3(-2, 0, 3), new Vector3(2, 0, 3));
        // A 20 by 20 floor with its top at y 0.
        Box("Floor", null, new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
        Make("PregameLobby").AddComponent<PregameLobbyScript>().register = new InputAction("Register", "<Gamepad>/start");
        GameObject container = Make("PlayerSpaceContainer");
        container.tag = "PlayerSpaceContainer";
        // The four player boxes start inactive; Program counts them with GetComponentsInChildren,
        // which skips inactive objects, so its count is of boxes shown.
        for (int i = 1; i <= 4; i++)
        {
            GameObject box = Make("PlayerBox " + i, container.transform);
            box.AddComponent<Outline>();
            box.SetActive(false);
        }
        GameObject ready = Make("ReadyPlayersDisplay");
        ready.AddComponent<Text>();
        ready.AddComponent<ReadyPlayersDisplay>();
    }

    /// <summary>
    /// The platform component goes on an empty parent at the position, while the 3 by 3 panel child
    /// carries the collider, its top level with the parent.
    /// </summary>
    static T Platform<T>(string name, Vector3 position) where T : TriggerPlatform
    {
        GameObject platform = Make(name, null, position);
        Box("Panel", platform.transform, new Vector3(0, -0.1f, 0), new Vector3(3, 0.2f, 3));
        return platform.AddComponent<T>();
    }

    static void BrawlScene()
    {
        // The first two spawnpoints are 2.5 apart along x.
        Level(new Vector3(0, 0, 0), new Vector3(2.5f, 0, 0), new Vector3(-4, 0, 4), new Vector3(4, 0, 4));
        Box("Floor", null, new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
        Make("Wincondition");
        Make("PlayerRespawner").AddComponent<PlayerRespawner>();
        GameObject clock = Make("CountDown");
        CountDownDisplay display = clock.AddComponent<CountDownDisplay>();
        display.text = clock.AddComponent<Text>();
        display.cd = clock.AddComponent<CountDown>();
        // The round clock starts at 90 seconds.
        display.cd.Time = 90;

        // The moving platform is a TriggerPlatform with movePlayer on, moved 6 along x at speed 1
        // by an ObstacleController on the same object.
        TriggerPlatform carrier = Platform<TriggerPlatform>("MovingPlatform", new Vector3(0, 0, -8));
        carrier.movePlayer = true;
        ObstacleController carry = carrier.gameObject.AddComponent<ObstacleController>();
        carry.moveOffset = new Vector3(6, 0, 0);
        carry.moveSpeed = 1;
        Platform<BoostPlatform>("BoostPlatform", new Vector3(-8, 0, 0));
        Platform<FallingPlatform>("FallingPlatform", new Vector3(8, 0, 0));
        Platform<ShrinkingPlatform>("ShrinkingPlatform", new Vector3(0, 0, 8)).shrinkTime = 5;
        Platform<TriggerPlatform>("StickyPlatform", new Vector3(-8, 0, 8)).gameObject.AddComponent<StickyPlatform>();

        ObstacleController obstacle = Box("Obstacle", null, new Vector3(-8, 0.5f, -8), Vector3.one).AddComponent<ObstacleController>();
        obstacle.moveOffset = new Vector3(0, 0, 4);
        obstacle.randomStart = obstacle.randomSpeed = true;
        // The obstacle's start and speed are random, the speed between 1 and 3.
        obstacle.speedRange = new Vector2(1, 3);

        // The spawner sits 5 up and 15 back over an area 10 by 4; prefabs and frequencies pair up
        // by index, crate with 1 and ball with 3.
        RandomSpawner spawner = Make("RandomSpawner", null, new Vector3(0, 5, -15)).AddComponent<RandomSpawner>();
        spawner.size = new Vector3(10, 0, 4);
        spawner.cooldownRange = new Vector2(2, 4);
        spawner.startAfter = 2;
        spawner.prefabs = new List<Transform> { crate, ball };
        spawner.frequencies = new List<int> { 1, 3 };
        spawner.scaleMultiplierRange = new Vector2(0.8f, 1.2f);
        spawner.limit = 5;
        spawner.randomRotation = true;
        spawner.randomColors = palette;
        Make("ItemSpawner", null, new Vector3(5, 1, -15)).AddComponent<ItemSpawner>().prefabs = new List<Transform> { crate, ball };

        // A bat lies on a table at hand height, to the left of the first spawn point.
        Box("Table", null, new Vector3(-0.9f, 0.5f, 0.3f), new Vector3(0.5f, 0.9f, 0.5f));
        // The table's top is at 0.95 (center 0.5, height 0.9), so the bat starts 0.15 above it.
        GameObject bat = Make("Bat", null, new Vector3(-0.9f, 1.1f, 0.3f));
        bat.tag = "PickupObject";
        bat.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.6f);
        bat.AddComponent<MeshRenderer>().material = new Material("Bat");
        PickupObject pickup = bat.AddComponent<PickupObject>();
        // No Rigidbody is added in this method, so this line relies on PickupObject bringing one
        // and must stay after AddComponent<PickupObject>.
        bat.GetComponent<Rigidbody>().drag = 10;
        // Grip and force points lie 0.25 either side of the bat's center, inside its 0.6 length.
        pickup.gripPosition = new Vector3(0, 0, -0.25f);
        pickup.forcePosition = new Vector3(0, 0, 0.25f);
        pickup.idleAnimation = batIdle;
        pickup.attackAnimation = batAttack;
        pickup.throwAnimation = batThrow;
        pickup.damageMultiplier = pickup.knockbackMultiplier = 1.5f;

        // One NPC fighter stands at (-4, 0, -4), built like a player but without input.
        Character(Make("NPC", null, new Vector3(-4, 0, -4)), true);
    }

    static void CourseScene()
    {
        // Two spawnpoints at x 1, 1.25 either side of the course's middle line.
        Level(new Vector3(1, 0, -1.25f), new Vector3(1, 0, 1.25f));
        Make("Wincondition");
        GameObject course = Make("Course");
        course.AddComponent<PlayerRespawner>();
        LevelGenerator generator = course.AddComponent<LevelGenerator>();
        generator.tileLengths = new List<float> { 10, 15, 10 };
        // startX is read from the generator, 0 by default, so the tiles match what it describes.
        float x = generator.startX;
        foreach (float length in generator.tileLengths)
        {
            // Tiles are laid end to end from startX: lengths 10, 15 and 10 give centers at 5, 17.5
            // and 30 and a course from 0 to 35, each tile 6 wide.
            Box("Tile", course.transform, new Vector3(x + length / 2, -0.5f, 0), new Vector3(length, 1, 6));
            x += length;
        }

        // The sweeper at x 12 is over the second tile, moving 4 along z with sinusMovement on.
        ObstacleController sine = Box("Sweeper", null, new Vector3(12, 0.5f, -2), Vector3.one).AddComponent<ObstacleController>();
        sine.moveOffset = new Vector3(0, 0, 4);
        sine.moveSpeed = 2;
        sine.sinusMovement = true;
        // The gate at x 20 is on the second tile; the bridge at 27 and the ramp at 32 are on the
        // third, which runs from 25 to 35.
        ObstacleController gate = Box("Gate", null, new Vector3(20, 0.5f, 0), Vector3.one).AddComponent<ObstacleController>();
        gate.moveOffset = new Vector3(0, 2, 0);
        gate.moveSpeed = 1;
        gate.singleTrip = true;
        Box("Bridge", null, new Vector3(27, 0.5f, 0), Vector3.one).AddComponent<ScaleAppear>().appearAfter = 3;
        Box("Ramp", null, new Vector3(32, 0.5f, 0), Vector3.one).AddComponent<ScaleVanish>().vanishAfter = 8;

        GameObject decoration = Make("Decoration", null, new Vector3(0, 0, 5));
        RandomColors colors = decoration.AddComponent<RandomColors>();
        colors.availableColors = palette;
        colors.coloredPercentage = 0.5f;
        // Four trees at local x 0, 3, 6 and 9, each with a second Box one up as its child; both
        // use a null layer, so they stay off LevelObject.
        for (int i = 0; i < 4; i++)
            Box("Tree", Box("Tree", decoration.transform, new Vector3(i * 3, 1, 0), Vector3.one, null).transform, Vector3.up, Vector3.one, null);
    }
    #endregion
}
