/*
 * Tests a fighter's movement, jumping, punching, health, knockouts, blocking, grabbing, pickups
 * and respawning. Each test loads a scene through Play, feeds pad controls with Host.Set or
 * GameHost.Press, advances time with Host.Run and then reads the character's components. Many
 * checks depend on the order of set, run and assert. A check made right after a control changes,
 * with no run in between, expects the reaction at once. Hits and physics are checked only after
 * time has passed. Health is probed with TakeHit, which returns true once a hit leaves the fighter
 * knocked out.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class FighterTests
{
    /// <summary>
    /// Horizontal speed of the hips' rigidbody. The vertical part is dropped so that falling or
    /// jumping doesn't count: a velocity of (3, 4, 0) gives 3.
    /// </summary>
    static float Speed(PlayerController p)
    {
        Vector3 v = p.Ragdoll.Hips.GetComponent<Rigidbody>().velocity;
        return new Vector3(v.x, 0, v.z).magnitude;
    }

    /// <summary>
    /// Holds the given control, or none when held is null, together with a full right stick for one
    /// second, then samples the hip speed. Both are released and half a second runs afterwards, so
    /// the next call starts near rest instead of carrying this sample's speed into the next one.
    /// </summary>
    static float MoveSpeedWhile(InputDevice pad, PlayerController p, string held)
    {
        if (held != null) Host.Set(pad, held, 1f);
        Host.Set(pad, "leftStick", new Vector2(1, 0));
        Host.Run(1);
        float speed = Speed(p);
        Host.Set(pad, "leftStick", Vector2.zero);
        if (held != null) Host.Set(pad, held, 0f);
        Host.Run(0.5f);
        return speed;
    }

    /// <summary>
    /// Live hit particles, found as untagged clones named HitParticles(Clone). The array is rebuilt
    /// on every read, so its length counts the effects alive at that moment.
    /// </summary>
    static GameObject[] HitEffects => GameObject.FindGameObjectsWithTag("Untagged").Where(g => g.name == "HitParticles(Clone)").ToArray();

    [Fact]
    public void StickMovesAndTurnsTheCharacterRelativeToTheCamera()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 1);
        PlayerController p = Play.Player(0);
        Vector3 start = p.Position;
        Host.Set(pads[0], "leftStick", new Vector2(1, 0));
        Host.Run(1);
        // One second of full right stick must cover more than two units along x, turn the hips to
        // face +x within a dot of 0.99, and drive the animator's Speed to 1. Half a second after
        // release, Speed must be back to 0.
        Assert.True(p.Position.x - start.x > 2);
        Assert.True(Vector3.Dot(p.Ragdoll.Hips.forward, Vector3.right) > 0.99f);
        Assert.Equal(1, Utility.FindChild(p.transform, "Target").GetComponent<Animator>().GetFloat("Speed"));
        Host.Set(pads[0], "leftStick", Vector2.zero);
        Host.Run(0.5f);
        Assert.Equal(0, Utility.FindChild(p.transform, "Target").GetComponent<Animator>().GetFloat("Speed"));

        // With the camera yawed 90 degrees, stick up maps to world +x rather than +z, and z must
        // stay within 0.01.
        Play.Find("Main Camera").rotation = Quaternion.Euler(40, 90, 0);
        start = p.Position;
        Host.Set(pads[0], "leftStick", new Vector2(0, 1));
        Host.Run(0.5f);
        Assert.True(p.Position.x - start.x > 1);
        Assert.True(Mathf.Abs(p.Position.z - start.z) < 0.01f);

        PrimitiveController npc = Object.FindObjectOfType<PrimitiveController>();
        ActiveRagdoll npcRagdoll = npc.GetComponent<ActiveRagdoll>();
        start = npcRagdoll.Hips.position;
        // The NPC is steered by writing inputDir directly. A vector of length 0.5 must move the
        // hips more than 0.5 along z in half a second and set Speed to exactly 0.5.
        npc.inputDir = Vector3.forward * 0.5f;
        Host.Run(0.5f);
        Assert.True(npcRagdoll.Hips.position.z - start.z > 0.5f);
        Assert.Equal(0.5f, Utility.FindChild(npc.transform, "Target").GetComponent<Animator>().GetFloat("Speed"));
    }

    [Fact]
    public void SneakingAndBlockingSlowTheWalk()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 1);
        PlayerController p = Play.Player(0);
        // Each expected speed is the configured speed divided by 40, compared to one decimal
        // place. Null holds nothing, leftStickPress sneaks and leftShoulder blocks.
        Assert.Equal(p.Ragdoll.runSpeed / 40, MoveSpeedWhile(pads[0], p, null), 1);
        Assert.Equal(p.Ragdoll.sneakSpeed / 40, MoveSpeedWhile(pads[0], p, "leftStickPress"), 1);
        Assert.Equal(p.Ragdoll.blockingWalkSpeed / 40, MoveSpeedWhile(pads[0], p, "leftShoulder"), 1);
    }

    [Fact]
    public void GroundedJumpGoesLimpUpwardWithDustArmsAndSoundAndTauntJumpsToo()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 1);
        PlayerController p = Play.Player(0);
        HandController right = Play.Hand(p, "Right"), left = Play.Hand(p, "Left");

        Host.Set(pads[0], "buttonSouth", 1f);
        // Checked before any time runs: the ragdoll must already be limp the moment the jump
        // button goes down.
        Assert.False(p.Ragdoll.IsActive);
        Host.Run(0.02f);
        Assert.True(p.Ragdoll.Hips.GetComponent<Rigidbody>().velocity.y > 1);
        Assert.True(Utility.FindChild(p.transform, "FootParticles").GetComponent<ParticleSystem>().isPlaying);
        Assert.Same(p.Ragdoll.jumpHandAnimation, right.CurrentAnimation);
        Assert.Same(p.Ragdoll.jumpHandAnimation, left.CurrentAnimation);
        Assert.True(p.Ragdoll.jumpSound.isPlaying);
        Host.Run(0.1f);
        // The button is released only after 0.12 s held. Both hands must leave their jump
        // animation with no further run.
        Host.Set(pads[0], "buttonSouth", 0f);
        Assert.False(right.InAnimation);
        Assert.False(left.InAnimation);

        Host.Run(0.1f);
        // Dpad up taunts, putting taunt1Animation on both hands.
        GameHost.Press(pads[0], "dpad/up");
        Assert.Same(p.taunt1Animation, right.CurrentAnimation);
        Assert.Same(p.taunt1Animation, left.CurrentAnimation);
    }

    [Fact]
    public void PunchesHitOncePerSwingBufferWhileBusyAndKnockOut()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 2);
        PlayerController attacker = Play.Player(0), victim = Play.Player(1);
        GameHost.WalkTo(pads[0], attacker, victim.Position);
        // Distance before any punch, used to show the two hits push the victim back by more than
        // 0.05.
        float distance = Vector3.Distance(attacker.Position, victim.Position);

        GameHost.Press(pads[0], "rightTrigger");
        Host.Run(0.1f);
        // This press comes while the first swing is still under way and must be buffered. Exactly
        // two hit effects within the 1.3 s show that each swing hit once, and the victim is still
        // standing.
        GameHost.Press(pads[0], "rightTrigger");
        Host.Run(1.2f);
        Assert.True(victim.Ragdoll.IsActive);
        Assert.Equal(2, HitEffects.Length);
        Assert.Equal("Punch effect", HitEffects[1].GetComponent<ParticleSystemRenderer>().material.name);
        Assert.True(Vector3.Distance(attacker.Position, victim.Position) > distance + 0.05f);

        // A third punch after walking up again knocks the victim out. The ragdoll goes limp and
        // the newest hit particles use the knockout material.
        GameHost.WalkTo(pads[0], attacker, victim.Position);
        GameHost.Press(pads[0], "rightTrigger");
        Host.Run(0.6f);
        Assert.False(victim.Ragdoll.IsActive);
        Assert.Equal("Knockout effect", HitEffects.Last().GetComponent<ParticleSystemRenderer>().material.name);
    }

    [Fact]
    public void HitNpcIsFlaggedAndTakesTheAttackersMaterial()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 1);
        PlayerController attacker = Play.Player(0);
        ActiveRagdoll npc = Object.FindObjectOfType<PrimitiveController>().GetComponent<ActiveRagdoll>();
        GameHost.WalkTo(pads[0], attacker, npc.Hips.position);
        GameHost.Press(pads[0], "rightTrigger");
        Host.Run(0.6f);
        Assert.True(npc.GotHit);
        // The NPC's material is replaced by the attacker's, which for the first player is named
        // Player 1.
        Assert.Equal("Player 1", npc.GetMaterial().name);
    }

    [Fact]
    public void KnockedOutFighterGoesLimpAndWakesAtFullHealthUnlessKnockoutsKill()
    {
        Play.Minigame("Brawl", 1);
        PlayerController p = Play.Player(0);
        // A 100-point hit knocks out a fresh fighter. After 5.1 s it is up again at full health,
        // so a hit of 99 leaves it standing and one more point knocks it out.
        Assert.True(p.Ragdoll.TakeHit(100));
        Assert.False(p.Ragdoll.IsActive);
        Assert.True(p.Ragdoll.IsKnockedOut);
        Assert.True(p.Ragdoll.knockoutSound.isPlaying);
        Host.Run(5.1f);
        Assert.True(p.Ragdoll.IsActive);
        Assert.False(p.Ragdoll.TakeHit(99));
        Assert.True(p.Ragdoll.TakeHit(1));
        // Knocked out in the air past its wakeup time, it wakes once it lands.
        p.transform.position += Vector3.up * 5;
        Host.Run(5.1f);
        Assert.False(p.Ragdoll.IsActive);
        // Back on the ground with its wakeup time long past, it must stand up within one 0.04 s
        // run.
        p.transform.position -= Vector3.up * 5;
        Host.Run(0.04f);
        Assert.True(p.Ragdoll.IsActive);

        // In Course a knockout kills. The player is marked dead, and the ragdoll is still limp
        // after 6 s, later than the 5.1 s by which a Brawl fighter woke.
        Play.Minigame("Course", 1);
        p = Play.Player(0);
        Assert.True(p.Ragdoll.TakeHit(100));
        Assert.True(p.PlayerData.IsDead);
        Host.Run(6);
        Assert.False(p.Ragdoll.IsActive);
    }

    [Fact]
    public void HealthRules()
    {
        Play.Lobby(1);
        // Lobby does not wait out the knockout the character spawns in. The 3.1 s run below is the
        // same wait that Minigame uses by default.
        ActiveRagdoll fighter = Play.Player(0).Ragdoll;
        // Hits during the knockout that every character spawns in deal no damage.
        Assert.False(fighter.TakeHit(100));
        Host.Run(3.1f);
        Assert.False(fighter.TakeHit(90));
        // 10 left, healed in steps of 40 every 10 s up to the maximum: 50, 90, 100.
        Host.Run(30.1f);
        // Healed back to 100: a hit of 99 leaves 1, and the last point knocks out.
        Assert.False(fighter.TakeHit(99));
        Assert.True(fighter.TakeHit(1));
    }

    [Fact]
    public void ZeroOverridesUseThePartsDamage()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 2);
        PlayerController attacker = Play.Player(0), victim = Play.Player(1);
        GameHost.WalkTo(pads[0], attacker, victim.Position);
        GameHost.Press(pads[0], "rightTrigger");
        Host.Run(0.04f);
        // Just after the swing starts, the right hand reports a hit with both trailing overrides
        // at 0, so the part's own damage decides the amount.
        Play.Hand(attacker, "Right").HitRagdoll(victim.transform, Vector3.forward, victim.Position, Vector3.up, 0, 0);
        // The victim must end with exactly 60 health: 59 keeps it up and 1 more knocks it out.
        Assert.False(victim.Ragdoll.TakeHit(59));
        Assert.True(victim.Ragdoll.TakeHit(1));
    }

    [Fact]
    public void BlockRaisesTheGuardUntilReleased()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 1);
        PlayerController p = Play.Player(0);
        HandController hand = Play.Hand(p, "Left");
        Host.Set(pads[0], "leftShoulder", 1f);
        // The guard needs the button held for 0.6 s before the left hand shows blockAnimation.
        // Releasing ends it at once, with no run before the check.
        Host.Run(0.6f);
        Assert.Same(p.Ragdoll.blockAnimation, hand.CurrentAnimation);
        Host.Set(pads[0], "leftShoulder", 0f);
        Assert.False(hand.InAnimation);
    }

    [Fact]
    public void GrabHoldsAnotherCharacterByABreakableJointUntilReleased()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 2);
        PlayerController p = Play.Player(0), other = Play.Player(1);
        GameHost.WalkTo(pads[0], p, other.Position);
        HandController hand = Play.Hand(p, "Right");
        // Holding buttonEast next to the other player for 0.6 s joins the right hand to one of the
        // other's rigidbodies. The owner is identified by climbing to the Player-tagged parent.
        Host.Set(pads[0], "buttonEast", 1f);
        Host.Run(0.6f);
        CharacterJoint joint = hand.GetComponent<CharacterJoint>();
        Assert.NotNull(joint);
        Assert.Same(other.transform, Utility.FindParentByTag(joint.connectedBody.transform, "Player"));
        Assert.Equal(15000, joint.breakForce);
        Assert.True(p.Ragdoll.grabSound.isPlaying);
        // Release must remove the joint within a single 0.04 s step.
        Host.Set(pads[0], "buttonEast", 0f);
        Host.Run(0.04f);
        Assert.Null(hand.GetComponent<CharacterJoint>());
    }

    /// <summary>
    /// Holds buttonWest for a second to pull in a pickup within reach, releases it, and returns
    /// whatever the left hand then holds. It returns null if nothing arrived.
    /// </summary>
    static PickupObject PickUpBat(InputDevice pad, PlayerController p)
    {
        Host.Set(pad, "buttonWest", 1f);
        Host.Run(1);
        Host.Set(pad, "buttonWest", 0f);
        Host.Run(0.1f);
        return Play.Hand(p, "Left").HeldObject;
    }

    [Fact]
    public void PickupIsPulledIntoTheHandPlaysItsAnimationsAndIsThrown()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 1);
        PlayerController p = Play.Player(0);
        HandController hand = Play.Hand(p, "Left");
        PickupObject bat = PickUpBat(pads[0], p);
        Assert.NotNull(bat);
        Assert.True(bat.IsPickedUp);
        Assert.True(hand.IsHoldingObject);
        Host.Run(0.6f);
        Assert.Same(bat.idleAnimation, hand.CurrentAnimation);
        // The attack animation must start within 0.04 s of the trigger. The 0.6 s that follows
        // lets it finish before the throw.
        GameHost.Press(pads[0], "leftTrigger");
        Host.Run(0.04f);
        Assert.Same(bat.attackAnimation, hand.CurrentAnimation);
        Host.Run(0.6f);

        Collider hips = p.Ragdoll.Hips.GetComponent<Collider>(), batCollider = bat.GetComponent<Collider>();
        // Pressing buttonWest while holding throws the bat. The hand lets go, the throw sound
        // plays, the bat leaves faster than 3, and its collisions with the thrower's hips are
        // ignored for a while.
        GameHost.Press(pads[0], "buttonWest");
        Host.Run(0.5f);
        Assert.False(hand.IsHoldingObject);
        Assert.False(bat.IsPickedUp);
        Assert.True(p.Ragdoll.throwSound.isPlaying);
        Assert.True(bat.GetComponent<Rigidbody>().velocity.magnitude > 3);
        Assert.True(Physics.GetIgnoreCollision(hips, batCollider));
        // 1.2 s after the throw, the bat and the hips collide again.
        Host.Run(0.7f);
        Assert.False(Physics.GetIgnoreCollision(hips, batCollider));

        // A pull shorter than a frame still puts the grip in the hand.
        hand.grabObjectPullTime = 0.01f;
        Host.Set(pads[0], "buttonWest", 1f);
        // Steps of 0.02 s, up to 100 of them (2 s), stopping as soon as the hand holds the bat.
        // The grip must then sit within 0.01 of the hand's grab point.
        for (int i = 0; i < 100 && !hand.IsHoldingObject; i++) Host.Run(0.02f);
        Assert.True(Vector3.Distance(hand.transform.TransformPoint(hand.grabObjectPosition), bat.WorldGripPosition) < 0.01f);
    }

    [Fact]
    public void HeldObjectsHitWithTheirMultipliersAndThrownOnesHurtOnce()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 2);
        PlayerController p = Play.Player(0), victim = Play.Player(1);
        PickUpBat(pads[0], p);
        GameHost.WalkTo(pads[0], p, victim.Position);
        GameHost.Press(pads[0], "leftTrigger");
        Host.Run(0.8f);
        // A swing deals the attack's 20 damage times 1.5.
        Assert.False(victim.Ragdoll.TakeHit(69));
        Assert.True(victim.Ragdoll.TakeHit(1));
        // The 5.1 s wait lets the victim wake at full health before the throw.
        Host.Run(5.1f);
        GameHost.WalkTo(pads[0], p, victim.Position);
        GameHost.Press(pads[0], "buttonWest");
        Host.Run(1.5f);
        // The throw's 30 projectile damage times 1.5, once.
        Assert.False(victim.Ragdoll.TakeHit(54));
        Assert.True(victim.Ragdoll.TakeHit(1));
    }

    [Fact]
    public void FallenOrRespawningCharactersComeBackAtASpawnPoint()
    {
        InputDevice[] pads = Play.Minigame("Brawl", 1);
        PlayerController p = Play.Player(0);
        // Positions of the Spawnpoints children. Every respawn below must land exactly on one of
        // them.
        var spawns = Play.Find("Spawnpoints").Cast<Transform>().Select(t => t.position).ToList();
        // Hips dropped to y = -8 must trigger a fall respawn within one 0.04 s run.
        p.Ragdoll.Hips.position = new Vector3(3, -8, 3);
        Host.Run(0.04f);
        Assert.Contains(p.Position, spawns);
        p.Ragdoll.Hips.position = new Vector3(10, 1, 10);
        // buttonNorth respawns the character at once; the check follows the press with no run.
        GameHost.Press(pads[0], "buttonNorth");
        Assert.Contains(p.Position, spawns);

        // Spawning player 0 again must create a new controller, placed on a spawn point.
        PlayerManager.Instance.SpawnSinglePlayer(0);
        Assert.NotSame(p, Play.Player(0));
        Assert.Contains(Play.Player(0).transform.position, spawns);
        Host.Run(3.1f);
        // After the 3.1 s spawn knockout, Kill marks the player dead and leaves the ragdoll limp.
        Play.Player(0).Ragdoll.Kill();
        Host.Run(0.04f);
        Assert.True(PlayerManager.Instance.Players[0].IsDead);
        Assert.False(Play.Player(0).Ragdoll.IsActive);
    }

    [Fact]
    public void OnACourseRespawnIsAtTheStartOfTheFurthestTileReached()
    {
        Play.Minigame("Course", 1);
        PlayerController p = Play.Player(0);
        // Hips placed at x = 12 count as progress. Falling afterwards respawns the character at
        // (10, 10, 0).
        p.Ragdoll.Hips.position = new Vector3(12, 1, 0);
        Host.Run(0.04f);
        p.Ragdoll.Hips.position = new Vector3(3, -8, 0);
        Host.Run(0.04f);
        Assert.Equal(new Vector3(10, 10, 0), p.Position);
        p.Ragdoll.Hips.position = new Vector3(40, 1, 0);
        Host.Run(0.04f);
        // After reaching x = 40 and falling from there, the respawn must be at (0, 10, 0).
        p.Ragdoll.Hips.position = new Vector3(40, -8, 0);
        Host.Run(0.04f);
        Assert.Equal(new Vector3(0, 10, 0), p.Position);
    }
}
