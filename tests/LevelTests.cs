/*
 * Checks the moving parts of the minigame scenes: platforms, obstacles, spawners, scenery that
 * grows or shrinks, decoration colours and the countdown clock. Each test places a character, runs
 * time and reads transforms and components. Platform tests enter through OnPlatform and leave with
 * StepOff, so each platform's timing is measured from those two moves. Spawner output is counted
 * as the spawner's child transforms.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests
{
    /// <summary>
    /// Loads Brawl with a wait of 0, so the timing starts right after the scene loads. It then sets
    /// the character onto the named platform's position.
    /// </summary>
    static PlayerController OnPlatform(string platform)
    {
        Play.Minigame("Brawl", 1, 0);
        PlayerController p = Play.Player(0);
        Play.StandOn(p, platform);
        return p;
    }

    /// <summary>
    /// Moves the character to (-4, 0, 4), which these tests use as a spot off every platform.
    /// </summary>
    static void StepOff(PlayerController p) => p.transform.position = new Vector3(-4, 0, 4);

    [Fact]
    public void TriggerPlatformSeesPlayersAboveAndCarriesThem()
    {
        PlayerController p = OnPlatform("MovingPlatform");
        TriggerPlatform platform = Play.Find("MovingPlatform").GetComponent<TriggerPlatform>();
        // Within one 0.04 s step the platform must notice the character and parent it.
        Host.Run(0.04f);
        Assert.True(platform.IsTriggered);
        Assert.Same(platform.transform, p.transform.parent);
        Vector3 hips = p.Position, start = platform.transform.position;
        Host.Run(1);
        Vector3 moved = platform.transform.position - start;
        Assert.True(moved.x > 0.9f);
        // While parented, the character moves by exactly the platform's displacement: over 0.9
        // along x in one second.
        Assert.Equal(hips + moved, p.Position);

        // Once the character steps off, the platform must clear its trigger and unparent it within
        // 0.04 s.
        StepOff(p);
        Host.Run(0.04f);
        Assert.False(platform.IsTriggered);
        Assert.Null(p.transform.parent);
    }

    [Fact]
    public void BoostPlatformWigglesLaunchesAndGlidesHome()
    {
        PlayerController p = OnPlatform("BoostPlatform");
        Transform platform = Play.Find("BoostPlatform");
        Vector3 home = platform.position;
        // The platform wiggles within 0.2 s, is over 5 units up by 0.8 s, keeps rising past 15
        // after the character leaves, and is back exactly home 3 s later.
        Host.Run(0.2f);
        Assert.NotEqual(home, platform.position);
        Host.Run(0.6f);
        Assert.True(platform.position.y - home.y > 5);
        StepOff(p);
        Host.Run(1);
        Assert.True(platform.position.y - home.y > 15);
        Host.Run(3);
        Assert.Equal(home, platform.position);

        // Turned, it launches along its own up and still glides home in world space.
        platform.rotation = Quaternion.Euler(0, 90, 0);
        Play.StandOn(p, "BoostPlatform");
        Host.Run(0.8f);
        StepOff(p);
        Host.Run(4);
        Assert.Equal(home, platform.position);

        // Fast enough to step past home, it still lands there.
        platform.GetComponent<BoostPlatform>().returnSpeed = 16;
        Play.StandOn(p, "BoostPlatform");
        Host.Run(0.8f);
        StepOff(p);
        Host.Run(4);
        Assert.Equal(home, platform.position);
    }

    [Fact]
    public void FallingPlatformGrowsWigglesFallsShrinksAndRespawns()
    {
        PlayerController p = OnPlatform("FallingPlatform");
        Transform platform = Play.Find("FallingPlatform");
        Rigidbody body = platform.GetComponent<Rigidbody>();
        Vector3 home = platform.position;
        // Timeline from placement: at 0.5 s the scale is below 1; at 1.1 s it is back to one; at
        // 1.4 s it has moved but is still kinematic; at 4.4 s it is falling.
        Host.Run(0.5f);
        Assert.True(platform.localScale.x < 1);
        Host.Run(0.6f);
        Assert.Equal(Vector3.one, platform.localScale);
        Host.Run(0.3f);
        Assert.NotEqual(home, platform.position);
        Assert.True(body.isKinematic);
        Host.Run(3);
        Assert.False(body.isKinematic);
        StepOff(p);
        // 5.1 s after the character leaves it is kinematic again. About 1.1 s later it has shrunk
        // below 0.05, and after 10.5 s more it is home and growing back past 0.3.
        Host.Run(5.1f);
        Assert.True(body.isKinematic);
        Host.Run(1.1f);
        Assert.True(platform.localScale.x < 0.05f);
        Host.Run(10.5f);
        Assert.Equal(home, platform.position);
        Assert.True(platform.localScale.x > 0.3f);
    }

    [Fact]
    public void FallingPlatformTouchVariants()
    {
        PlayerController p = OnPlatform("FallingPlatform");
        FallingPlatform platform = Play.Find("FallingPlatform").GetComponent<FallingPlatform>();
        Rigidbody body = platform.GetComponent<Rigidbody>();
        StepOff(p);
        // The character leaves at once, and the 1.1 s wait lets the platform settle before the
        // short touch.
        Host.Run(1.1f);
        // A short touch is forgiven.
        Play.StandOn(p, "FallingPlatform");
        Host.Run(0.3f);
        StepOff(p);
        Host.Run(4);
        Assert.True(body.isKinematic);

        // With singleTouch it falls all the same, and without respawn it stays gone.
        platform.singleTouch = true;
        platform.respawnEnabled = false;
        Play.StandOn(p, "FallingPlatform");
        Host.Run(0.3f);
        StepOff(p);
        Host.Run(3);
        Assert.False(body.isKinematic);
        Host.Run(6.2f);
        // With respawn off, the component disables itself 9.2 s after the fall starts. After 12 s
        // more, the scale has reached zero.
        Assert.False(platform.enabled);
        Host.Run(12);
        Assert.Equal(Vector3.zero, platform.transform.localScale);
    }

    [Fact]
    public void ShrinkingPlatformShrinksOnlyWhileOccupiedAndVanishes()
    {
        PlayerController p = OnPlatform("ShrinkingPlatform");
        Transform platform = Play.Find("ShrinkingPlatform");
        // 2.5 s occupied brings the scale from 1 to about 0.5, checked to one decimal. With nobody
        // on it for a second, the scale stays there.
        Host.Run(2.5f);
        Assert.Equal(0.5f, platform.localScale.x, 1);
        StepOff(p);
        Host.Run(1);
        Assert.Equal(0.5f, platform.localScale.x, 1);
        // The right foot over the centre, which the platform keeps to the end.
        p.transform.position = Play.Find("ShrinkingPlatform").position + new Vector3(-0.15f, 0, 0);
        // At the same rate, the remaining 0.5 takes about 2.5 s, so 2.6 s is just past the point
        // where the platform deactivates itself.
        Host.Run(2.6f);
        Assert.False(platform.gameObject.activeSelf);
    }

    [Fact]
    public void ObstaclesMoveBackAndForthOrAlongASine()
    {
        Play.Minigame("Brawl", 1);
        ObstacleController obstacle = Play.Find("Obstacle").GetComponent<ObstacleController>();
        Assert.InRange(obstacle.moveSpeed, 1, 3);
        var zs = new List<float>();
        // 300 steps of 0.04 s give 12 s of samples, enough to reach both ends at a speed of 1 to
        // 3. The ends are about -8 and -4 on z.
        for (int i = 0; i < 300; i++)
        {
            Host.Run(0.04f);
            zs.Add(obstacle.transform.localPosition.z);
        }
        Assert.InRange(zs.Min(), -8.01f, -7.9f);
        Assert.InRange(zs.Max(), -4.1f, -3.99f);
        // Fast enough to step past its end, it still stops there and turns back.
        obstacle.moveSpeed = 7;
        obstacle.transform.localPosition = new Vector3(-8, 0.5f, -8);
        zs.Clear();
        // At speed 7, each 0.02 s step moves 0.14. The 2 s run covers 14 units, enough for the
        // 4-unit trip out to the -4 end and back.
        for (int i = 0; i < 100; i++)
        {
            Host.Run(0.02f);
            zs.Add(obstacle.transform.localPosition.z);
        }
        // Skipping the samples below -4 starts the list at the far end, so exactly -8 must turn up
        // on the way back.
        Assert.Contains(zs.SkipWhile(z => z < -4), z => z == -8);
        // Each copy draws its own direction, so some head back towards their start first.
        var copies = Enumerable.Range(0, 20).Select(_ => Object.Instantiate(obstacle.gameObject).transform).ToList();
        var before = copies.Select(t => t.localPosition.z).ToList();
        Host.Run(0.02f);
        Assert.Contains(copies.Zip(before), c => c.First.localPosition.z < c.Second);

        Play.Minigame("Course", 1);
        Transform sine = Play.Find("Sweeper"), gate = Play.Find("Gate");
        Host.Run(0.04f);
        // The sweeper follows -2 + 4·(sin(2t)/2 + 0.5), which ranges from -2 to 2. It is checked
        // to two decimals at two different times.
        Assert.Equal(-2 + 4 * (Mathf.Sin(Time.time * 2) / 2 + 0.5f), sine.localPosition.z, 2);
        Host.Run(1.5f);
        Assert.Equal(-2 + 4 * (Mathf.Sin(Time.time * 2) / 2 + 0.5f), sine.localPosition.z, 2);
        // By about 5.5 s the gate is at y = 2.5 and its obstacle controller has disabled itself.
        Host.Run(4);
        Assert.Equal(2.5f, gate.localPosition.y, 3);
        Assert.False(gate.GetComponent<ObstacleController>().enabled);
    }

    /// <summary>
    /// The spawner's direct children, in sibling order.
    /// </summary>
    static List<Transform> Spawned(RandomSpawner spawner) => spawner.transform.Cast<Transform>().ToList();

    [Fact]
    public void RandomSpawnerSpawnsColouredScaledPrefabsInItsBoxUpToItsLimit()
    {
        Play.Minigame("Brawl", 1, 0);
        RandomSpawner spawner = Play.Find("RandomSpawner").GetComponent<RandomSpawner>();
        Assert.Empty(Spawned(spawner));
        // Nothing spawns at first. After 2 s exactly one object exists, inside a box of ±5 on x
        // and ±2 on z around the spawner, scaled 0.8 to 1.2, and coloured from the palette.
        Host.Run(2);
        Transform first = Spawned(spawner).Single();
        Vector3 offset = first.position - spawner.transform.position;
        Assert.InRange(offset.x, -5, 5);
        Assert.InRange(offset.z, -2, 2);
        Assert.InRange(first.localScale.x, 0.8f, 1.2f);
        Assert.Contains(first.GetComponent<Renderer>().material.GetColor("_GridColor"), spawner.randomColors.colors);
        Host.Run(30);
        // After 30 s more the count has stopped at the limit of 5.
        Assert.Equal(5, Spawned(spawner).Count);
    }

    [Fact]
    public void WeightedPickNeverTakesAZeroWeightPrefab()
    {
        Play.Minigame("Brawl", 1, 0);
        RandomSpawner spawner = Play.Find("RandomSpawner").GetComponent<RandomSpawner>();
        // In this test, a limit of 0 doesn't stop spawning: over 20 objects appear in 3 s with a
        // 0.02 s cooldown.
        spawner.limit = 0;
        spawner.cooldownRange = new Vector2(0.02f, 0.02f);
        // Weights index the prefabs in order: with {0, 1} every spawn is a Ball, and with {1, 0}
        // every spawn is a Crate.
        spawner.frequencies = new List<int> { 0, 1 };
        Host.Run(3);
        Assert.True(Spawned(spawner).Count > 20);
        Assert.All(Spawned(spawner), t => Assert.Equal("Ball(Clone)", t.name));
        spawner.frequencies = new List<int> { 1, 0 };
        int before = Spawned(spawner).Count;
        Host.Run(1);
        // The check skips everything spawned before the switch plus one more, then expects only
        // crates.
        Assert.All(Spawned(spawner).Skip(before + 1), t => Assert.Equal("Crate(Clone)", t.name));
    }

    [Fact]
    public void ItemSpawnerButtonsSpawnTheirPrefab()
    {
        Play.Minigame("Brawl", 1);
        Transform spawner = Play.Find("ItemSpawner");
        // Each button spawns its prefab as a child at the spawner's own position.
        Host.Click("Spawn Ball");
        Host.Run(0.02f);
        Transform ball = spawner.Cast<Transform>().Single();
        Assert.Equal("Ball(Clone)", ball.name);
        Assert.Equal(spawner.position, ball.position);
        Host.Click("Spawn Crate");
        Host.Run(0.02f);
        Assert.Equal("Crate(Clone)", spawner.GetChild(1).name);
    }

    [Fact]
    public void ObjectsGrowInAfterADelayOrShrinkAwayAndAreDestroyed()
    {
        Play.Minigame("Course", 1, 0);
        Transform bridge = Play.Find("Bridge");
        // The bridge starts at zero scale. At 3.3 s it is partly grown; at 4.3 s it is full size
        // and its ScaleAppear has disabled itself.
        Assert.Equal(Vector3.zero, bridge.localScale);
        Host.Run(3.3f);
        Assert.True(bridge.localScale.x > 0 && bridge.localScale.x < 1);
        Host.Run(1);
        Assert.Equal(Vector3.one, bridge.localScale);
        Assert.False(bridge.GetComponent<ScaleAppear>().enabled);

        Transform ramp = Play.Find("Ramp");
        // The ramp stays full size at 5.5 s, is shrinking at 8 s, and by 9 s is destroyed, so Find
        // returns null.
        Host.Run(1.2f);
        Assert.Equal(Vector3.one, ramp.localScale);
        Host.Run(2.5f);
        Assert.True(ramp.localScale.x > 0 && ramp.localScale.x < 1);
        Host.Run(1);
        Assert.Null(GameObject.Find("Ramp"));
    }

    [Fact]
    public void DecorationGetsPaletteColoursWholeSubtreesAlike()
    {
        Play.Minigame("Course", 1);
        RandomColors decoration = Play.Find("Decoration").GetComponent<RandomColors>();
        List<Color> palette = decoration.availableColors.colors;
        foreach (Transform tree in decoration.transform)
        {
            Color color = tree.GetComponent<Renderer>().material.GetColor("_GridColor");
            // The palette's first entry is never used. Each subtree gets one colour, shared by
            // both grid properties and by its first child.
            Assert.Contains(color, palette.Skip(1));
            Assert.Equal(color, tree.GetComponent<Renderer>().material.GetColor("_SmallGridColor"));
            Assert.Equal(color, tree.GetChild(0).GetComponent<Renderer>().material.GetColor("_GridColor"));
        }
    }

    [Fact]
    public void CountdownShowsTheTimeLeftRedUnderTenSeconds()
    {
        // en-US fixes the decimal point, so the label reads 9.50s rather than a comma form.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        Play.Minigame("Brawl", 1);
        CountDown clock = Object.FindObjectOfType<CountDown>();
        Text text = clock.GetComponent<Text>();
        Assert.Equal(Color.white, text.color);
        // About 4.3 s have passed since the minigame began, so the clock is between 85 and 90.
        Assert.True(clock.Time < 90 && clock.Time > 85);
        clock.Time = 9.5f;
        Host.Run(0.02f);
        Assert.Equal("9.50s", text.text);
        Assert.Equal(Color.red, text.color);
        // After 10 s the clock stops at 0.00s instead of going negative.
        Host.Run(10);
        Assert.Equal("0.00s", text.text);
    }
}
