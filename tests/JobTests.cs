// One short test for each job of the game, through the example's scenes and typed commands,
// then the rules that the jobs rest on. The engine's state is static: the tests run one at a time.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// The engine's state is static and lives on from test to test, so the time scale, the quit
    /// flag and the held keys are put back here. The object named DOTween is kept across scene
    /// loads, so it is marked for destruction. Host.Start's EndFrame then kills it (due at once)
    /// before building the scene.
    /// </summary>
    static void Load(int scene)
    {
        Time.timeScale = 1f;
        Application.quit = false;
        Input.Hold(new KeyCode[0]);
        if (GameObject.Find("DOTween") is { } tweens) UnityEngine.Object.Destroy(tweens); // no tween of an earlier test goes on
        Host.Start(scene);
    }

    static void Run(params string[] commands)
    {
        // Passing the command as the message makes a failed assert name the command that Host.Run
        // could not read.
        foreach (var command in commands) Assert.True(Host.Run(command), command);
    }

    /// <summary>
    /// Find returns only active objects, so At and Get throw NullReferenceException when no active
    /// object has the name.
    /// </summary>
    static Transform At(string name) => GameObject.Find(name).transform;
    static T Get<T>(string name) => GameObject.Find(name).GetComponent<T>();
    /// <summary>
    /// Unlike Find, this includes inactive objects. Prefabs are not included, because Engine.Asset
    /// removed them from objects.
    /// </summary>
    static GameObject[] All(string name) => Engine.objects.Where(g => g.name == name).ToArray();
    static bool Flag(string name) => Get<Animator>("model").GetBool(name);
    /// <summary>
    /// The private field is read by reflection. Member returns null for a misspelled name, and
    /// Field then throws.
    /// </summary>
    static float Health => Field<float>(Get<PlayerController>("player"), "_currentHealth");
    static FieldInfo Member(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    static T Field<T>(object o, string name) => (T)Member(o, name).GetValue(o);

    // Puts the mouse over a point of the ground (y = 1), as a player aims.
    static void Aim(Vector3 point)
    {
        var camera = Camera.main;
        var local = Quaternion.Inverse(camera.transform.rotation) * (new Vector3(point.x, 1f, point.z) - camera.transform.position);
        float tan = MathF.Tan(camera.fieldOfView * MathF.PI / 360f);
        Run($"mouse {(local.x / local.z / tan * camera.pixelHeight / camera.pixelWidth + 1f) * camera.pixelWidth / 2f} {(local.y / local.z / tan + 1f) * camera.pixelHeight / 2f}");
    }

    static void UntilHit()
    {
        // This stops at the first frame where health is no longer 100, or after 900 frames (15 s)
        // at the most.
        for (int i = 0; i < 900 && Health == 100f; i++) Run("1");
    }

    [Fact]
    public void MenuPages_StartGoesOn_Mouse1GoesBackButNotFromPageOne_QuitQuits()
    {
        Load(0);
        Run("click start");
        Assert.Equal(1, SceneManager.current);
        Run("1 Mouse1");
        Assert.Equal(1, SceneManager.current);
        // The empty frame "1" releases Mouse1. Without it, Mouse1 would be in both held and
        // before, GetKeyDown would stay false, and the back step from page two would not happen.
        Run("click start", "1", "1 Mouse1");
        Assert.Equal(1, SceneManager.current);
        Run("click quit");
        Assert.True(Application.quit);
    }

    [Fact]
    public void FirstCharacter_WalksTurnsAndDashes_CameraFollows_AnimatorFlags()
    {
        Load(0);
        var character = At("character");
        var offset = At("camera").position - character.position;
        // This gives half a second at speed 5, or 2.5 units. With the diagonal normalised, each
        // axis gets 2.5 / √2 ≈ 1.77 and the rotator faces 45 degrees.
        Run("30 W D");
        Assert.Equal(2.5f / MathF.Sqrt(2f), character.position.x, 2);
        Assert.Equal(2.5f / MathF.Sqrt(2f), character.position.z, 2);
        Assert.Equal(45f, At("rotator").eulerAngles.y, 1);
        Assert.True(Flag("run"));
        Run("60 Mouse0");
        Assert.True(Flag("attack") && !Flag("run"));
        Assert.True((At("camera").position - character.position - offset).magnitude < .1f);
        float x = character.position.x;
        Run("1 D Space", "5");
        // The expected values are one frame of walking at speed 5 (5 / 60) plus half of the dash
        // range of 3. With dash_Duration 0.2 s, that is 12 frames, so 6 frames in the dash is half
        // done and 15 frames has it done.
        Assert.Equal(x + 5f / 60f + 1.5f, character.position.x, 2);
        Run("9");
        Assert.Equal(x + 5f / 60f + 3f, character.position.x, 2);
        Assert.True(character.forward.x > .9f);
    }

    [Fact]
    public void PlayerWalk_AtSpeed_DiagonalsNormalised_BodyTurns()
    {
        Load(6);
        var player = At("player");
        Run("30 D");
        // Thirty frames at speed 8 is 4 units.
        Assert.InRange(player.position.x, 3.5f, 4.5f);
        Assert.True(Flag("run"));
        Run("1 W D"); // W counts from the next physics step on
        var before = player.position;
        Run("30 W D");
        var moved = player.position - before;
        Assert.InRange(moved.magnitude, 3.5f, 4.5f);
        // Equal x and z, and a length near 4 rather than 4√2 ≈ 5.66, show that the diagonal is
        // normalised.
        Assert.Equal(moved.x, moved.z, 1);
        Assert.True(player.forward.x > .6f && player.forward.z > .6f);
        Run("5");
        Assert.False(Flag("run"));
    }

    [Fact]
    public void Dash_JumpsTheDashRange_NotAgainWithinTheCooldown()
    {
        Load(6);
        var player = At("player");
        // The 70 frames, about 1.17 s, pass the 1 s dash cooldown first. The second check's range
        // of 3 to 4 leaves room only for 3 frames of walking (0.4 units) and no second dash.
        Run("70", "3 D Space", "15");
        Assert.InRange(player.position.x, 2.9f, 3.5f);
        Run("3 D Space", "15");
        Assert.InRange(player.position.x, 3f, 4f);
    }

    [Fact]
    public void AimAndShoot_BulletsFlyToTheMousePoint_OnceACycle_LightFades()
    {
        Load(6);
        Run("1");
        Aim(new Vector3(10f, 1f, 0f));
        Run("30 Mouse0");
        Assert.True(Flag("attack"));
        var bullets = All("bullet");
        Assert.Equal(2, bullets.Length);
        Assert.All(bullets, b => Assert.True(b.transform.forward.x > .99f));
        Assert.True(bullets[0].transform.position.x > 3f);
        Assert.Equal(1f, Get<Light>("light").intensity);
        Run("300");
        Assert.Empty(All("bullet"));
    }

    [Fact]
    public void HitAndKill_TheEnemyDies_TheCountFalls_VampirismRestoresHealth()
    {
        Load(6);
        UntilHit();
        Assert.Equal(80f, Health);
        // The nearest enemy is chosen and re-aimed at every frame, since it keeps moving. The loop
        // gives up after 55 frames.
        var target = All("enemy").OrderBy(e => (e.transform.position - At("player").position).sqrMagnitude).First();
        for (int i = 0; i < 55 && target; i++)
        {
            Aim(target.transform.position);
            Run("1 Mouse0");
        }
        Assert.False(target);
        // 80 after the hit, plus _killRestoresHealthValue of 10, gives 90.
        Assert.Equal(90f, Health);
        Assert.Equal(All("enemy").Length, Field<int>(GameManager.Instance, "_currentEnemyCount"));
    }

    [Fact]
    public void Spawner_EnemiesAppearTenToFifteenAway_UpToTheCap()
    {
        Load(6);
        // 62 frames is just over one spawn cooldown of 1 s, so one enemy is expected.
        Run("62");
        var enemy = Assert.Single(All("enemy"));
        Assert.InRange((enemy.transform.position - At("player").position).magnitude, 9.9f, 15.1f);
        // 1400 frames is about 23 s at one spawn a second. Expecting exactly 20 means spawning
        // stops at that count.
        Run("1400 W");
        Assert.Equal(20, All("enemy").Length);
    }

    [Fact]
    public void EnemySteering_TowardThePlayer_FacingTheirVelocity()
    {
        Load(6);
        Run("62");
        var enemy = All("enemy")[0].transform;
        enemy.GetComponent<Rigidbody>().velocity = Vector3.zero;
        Run("60"); // one second of steering from rest, at the physics rate whatever the frame rate
        Assert.InRange(enemy.GetComponent<Rigidbody>().velocity.magnitude, 1.85f, 1.97f);
        float before = (enemy.position - At("player").position).magnitude;
        Run("120");
        Assert.True((enemy.position - At("player").position).magnitude < before - 1.5f);
        Assert.True(Vector3.Dot(enemy.forward, enemy.GetComponent<Rigidbody>().velocity.normalized) > .9f);
    }

    [Fact]
    public void ContactDamage_HealthBar_Death_InputIgnored_EnemiesFleeAndStopSpawning_SceneReloads()
    {
        Load(6);
        var player = Get<PlayerController>("player");
        UntilHit();
        // Thirty frames is half a second, inside the 1 s _takeDamageCooldown, so health stays at
        // 80.
        Run("30");
        Assert.Equal(80f, Health);
        Assert.InRange((float)Get<Renderer>("healthbar").material.values["_Health"], .8f, .9f);
        for (int i = 0; i < 900 && !player.IsDead; i++) Run("1");
        Assert.True(Flag("dead"));
        var position = At("player").position;
        var enemies = All("enemy");
        float Nearest() => enemies.Min(e => (e.transform.position - position).magnitude);
        float nearest = Nearest();
        // Once the player is dead, D must not move it, no enemy is added, and the enemies move
        // away from where the player fell.
        Run("120 D");
        Assert.Equal(position, At("player").position);
        Assert.Equal(enemies.Length, All("enemy").Length);
        Assert.True(Nearest() > nearest + 1f);
        // About two seconds later, the old player is destroyed and the game scene is built again.
        Run("130");
        Assert.False(player);
        Assert.Equal(6, SceneManager.current);
    }

    [Fact]
    public void Camera_TheRigEasesTowardThePlayer()
    {
        Load(6);
        Run("30 D");
        float rig = At("rig").position.x;
        Assert.True(rig > .5f && rig < At("player").position.x - .5f);
        Run("120");
        Assert.Equal(At("player").position.x, At("rig").position.x, 1);
    }

    [Fact]
    public void UpgradeAtJoyFire_PanelTimeScaleUpgradeNewPlaceNewTrail()
    {
        Load(6);
        // Two hundred frames at speed 8 is about 26.7 units along z. That brings the player within
        // 3.5 of the joy fire at z = 29, so the trigger overlaps before E is pressed.
        Run("200 W", "2 E", "10");
        var left = Get<TextMeshProUGUI>("left").text;
        Assert.NotEqual(left, Get<TextMeshProUGUI>("right").text);
        float slowing = Time.timeScale;
        Run("10 E");
        Assert.True(Time.timeScale < slowing);
        Assert.Equal(left, Get<TextMeshProUGUI>("left").text);
        Run("120");
        Assert.Equal(0f, Time.timeScale);

        var joyFire = At("joyfire").position;
        var label = left.Split('\n');
        // The first line of the label ends with the step after its last space, and the second line
        // reads "Current = " and the value.
        float step = float.Parse(label[0][(label[0].LastIndexOf(' ') + 1)..]), current = float.Parse(label[1]["Current = ".Length..]);
        Run("click left");
        // Find sees only active objects, so null means the panel was hidden by the click.
        Assert.Null(GameObject.Find("left"));
        var upgrades = ((IEnumerable)Field<object>(Get<PlayerController>("player"), "_upgradeList")).Cast<PlayerController.UpgradeMetaData>();
        Assert.Contains($"{label[0]}\nCurrent = {current + step}", upgrades.Select(u => u.UpgradeName));
        Assert.InRange((At("joyfire").position - joyFire).magnitude, 20f, 30f);
        var line = Get<LineRenderer>("trail");
        // Both ends of the new trail are expected at height 1 above the old and new joy fire
        // places.
        Assert.Equal(joyFire + Vector3.up, line.GetPosition(0));
        Assert.Equal(At("joyfire").position + Vector3.up, line.GetPosition(line.positionCount - 1));
        Run("60");
        Assert.Equal(1f, Time.timeScale, 2);
    }

    [Fact]
    public void JoyFirePopup_ShownWhileThePlayerIsInRange()
    {
        Load(6);
        Run("1");
        Assert.False(Get<Canvas>("popup").enabled);
        Run("200 W");
        Assert.True(Get<Canvas>("popup").enabled);
    }

    [Fact]
    public void GameKeys_RReloadsTheGame_EscapeGoesToTheMenu()
    {
        Load(6);
        var player = GameObject.Find("player");
        Run("1 R");
        Assert.False(player);
        Assert.Equal(6, SceneManager.current);
        Run("1 Escape");
        Assert.Equal(0, SceneManager.current);
    }

    [Fact]
    public void StrangeTrail_OnePointAUnit_EndsExactlyAtBothPointsAtHeightOne_WigglesBetween()
    {
        Load(6);
        Run("1");
        var line = Get<LineRenderer>("trail");
        // The trail runs from (0, 1, 1) to (0, 1, 29), a length of 28, which at one point a unit
        // gives 28 points.
        Assert.Equal(28, line.positionCount);
        Assert.Equal(new Vector3(0f, 1f, 1f), line.GetPosition(0));
        Assert.Equal(new Vector3(0f, 1f, 29f), line.GetPosition(27));
        Get<StrangeTrailBehaviour>("trail").CreatePoints(new Vector3(2f, 5f, 0f), new Vector3(12f, 0f, 0f));
        // From x = 2 to x = 12 is 10 units, so 10 points are expected. The start's y of 5 comes
        // out as 1.
        Assert.Equal(10, line.positionCount);
        Assert.Equal(new Vector3(2f, 1f, 0f), line.GetPosition(0));
        Assert.Equal(new Vector3(12f, 1f, 0f), line.GetPosition(9));
        Assert.Contains(Enumerable.Range(1, 8), i => line.GetPosition(i).z != 0f);
    }

    [Fact]
    public void Decorations_DitherFollowsTheCamera_PlatformSwings_SwordBobsAlongItsForward()
    {
        Load(6);
        Run("1");
        var stone = Get<Renderer>("stone").material.values;
        float distance = (Camera.main.transform.position - At("statue").position).magnitude;
        // The expected threshold is MinDistance plus the distance times (MaxDistance −
        // MinDistance) / 1000, with 0.1 and 100 giving 99.9 / 1000.
        Assert.Equal(.1f + distance * 99.9f / 1000f, (float)stone["_DitherThreshold"], 4);
        Assert.Equal(.01f, (float)stone["_DitherTexelSize"]);
        var (platform, sword) = (At("platform").position, At("sword").position);
        Run("20");
        Assert.Equal(6f, At("platform").position.x);
        Assert.NotEqual(platform.z, At("platform").position.z);
        Assert.True(Math.Abs(Vector3.Dot((At("sword").position - sword).normalized, At("sword").forward)) > .99f);
        Assert.Equal((6f, 1f), (Get<swordEntity>("sword").rotatespeed, Get<swordEntity>("sword").followspeed));
    }

    [Fact]
    public void InputFlag_StartOnPress_UpdateWhileHeld_EndOnRelease_KeptUntilReset()
    {
        var flag = new InputFlag(KeyCode.A, KeyCode.D);
        Input.Hold(new KeyCode[0]);
        // Holding nothing, then D, makes D a fresh press on this call.
        Input.Hold(new[] { KeyCode.D });
        flag.SetFlags();
        Assert.True(flag.Start && flag.Update && !flag.End);
        Input.Hold(new[] { KeyCode.D });
        flag.SetFlags();
        // Start stays true while D is only held, because flags are kept until ResetFlags clears
        // them.
        Assert.True(flag.Start);
        flag.ResetFlags();
        Input.Hold(new KeyCode[0]);
        flag.SetFlags();
        Assert.True(!flag.Start && !flag.Update && flag.End);
    }

    [Fact]
    public void FirstCharacter_AfterMaxDashDashes_NoDashForTheCooldown_ANextDashWithinDashWaitTimeGoes()
    {
        Load(0);
        var character = At("character");
        // Two dashes, with walking frames between them, use up maxDash of 2. The third dash, just
        // after, is expected to move only 1 to 2 units.
        Run("1 D Space", "15 D", "1", "1 D Space", "15 D", "1");
        float x = character.position.x;
        Run("1 D Space", "15 D");
        Assert.InRange(character.position.x - x, 1f, 2f);
        // Waiting out the cooldown, then dashing once, gives a start to count dashWaitTime from.
        // The next dash follows about 40 frames later, inside the 0.5 s wait, and goes the full
        // range.
        Run("60", "1 D Space", "39");
        x = character.position.x;
        Run("1 D Space", "15");
        Assert.True(character.position.x - x > 3f);
    }

    [Fact]
    public void OppositeKeysHeld_TheLastPressedWins()
    {
        Load(6);
        Run("10 A");
        float x = At("player").position.x;
        // With both keys held, D was pressed last, so the player is expected to move right.
        Run("30 A D");
        Assert.True(At("player").position.x > x + 1f);
    }

    [Fact]
    public void EnemiesKeepOutOfJoyFiresAvoidRange()
    {
        Load(6);
        // 218 frames at speed 8 is about 29 units, which puts the player at the joy fire. After 15
        // s of spawning, every enemy must stay more than 3 from it.
        Run("218 W", "900");
        var joyFire = At("joyfire").position;
        Assert.True(All("enemy").Length > 10);
        Assert.All(All("enemy"), e => Assert.True((e.transform.position - joyFire).magnitude > 3f));
    }

    [Fact]
    public void CritDoublesTheDamage_PiercingKeepsTheBulletForTheNextEnemy()
    {
        Load(6);
        var player = Get<PlayerController>("player");
        // Crit is set to always and piercing to one, by reflection.
        Member(player, "_critChance").SetValue(player, 100f);
        Member(player, "_piercingValue").SetValue(player, 1);
        Run("62");
        var enemy = All("enemy")[0].GetComponent<EnemyBehaviour>();
        Aim(enemy.transform.position);
        for (int i = 0; i < 150 && Field<float>(enemy, "_health") == 25f; i++) Run("1 Mouse0");
        // 25 down to 5 is 20 damage. That is one doubled hit if the base damage is 10.
        Assert.Equal(5f, Field<float>(enemy, "_health"));
        // Some bullet has used its one pierce and is still in the scene.
        Assert.Contains(All("bullet"), b => Field<BulletBehaviour.Dependency>(b.GetComponent<BulletBehaviour>(), "_dep").PiercingVal == 0);
    }
}
