// The host's (Unity's) part: the game's scene list (0 to 5 the menu pages, 6 the game) built in code, since engine
// scenes are not written, with the serialized settings that they would hold. Art (models, particles, shaders) is a blank placeholder.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

public static class Scenes
{
    /// <summary>
    /// Six menu builders for pages 0 to 5, then Arena, so the index of each entry is the number
    /// passed to SceneManager.LoadScene. For example, LoadScene(3) runs Menu(3), and LoadScene(6)
    /// runs Arena. Each builder only creates objects; the engine wakes and starts them on the next
    /// frame.
    /// </summary>
    public static readonly Action[] List = Enumerable.Range(0, 6).Select(page => (Action)(() => Menu(page))).Append(Arena).ToArray();

    // 0 to 5: the menu and its pages, each with the first character.
    static void Menu(int page)
    {
        // Stores page + 1 in targetscene, so page 0 stores 1 and page 5 stores 6, which is the
        // index of Arena.
        var manager = Add<scene_Manager>(Make("menu", 0f, 0f, 0f), "targetscene", page + 1);
        // The host's `click NAME` uses GameObject.Find, which returns the first active object with
        // that name. So each button name must be unique among the active objects of a scene.
        Add<Button>(Make("start", 0f, 0f, 0f), "onClick", (Action)manager.start);
        Add<Button>(Make("quit", 0f, 0f, 0f), "onClick", (Action)manager.close);
        // The camera is a root object at (0, 10, -8) with no rotation. It is the only camera in a
        // menu scene, so Camera.main finds it.
        var camera = Make("camera", 0f, 10f, -8f).AddComponent<Camera>();
        var character = Make("character", 0f, 0f, 0f);
        Make("model", 0f, 0f, 0f, character.transform).AddComponent<Animator>();
        // Each name must be a field of move, and each value must be assignable to that field's
        // type, or Add throws. Note that rotator is made as a separate root object, not as a child
        // of character.
        Add<move>(character, "speed", 5f, "camfollowSpeed", .1f, "rotationSpeed", .2f, "dash_Duration", .2f, "dash_Range", 3f,
            "dashCooldown", 1f, "dashWaitTime", .5f, "maxDash", 2, "up", KeyCode.W, "down", KeyCode.S, "right", KeyCode.D,
            "left", KeyCode.A, "cam", camera, "rotator", Make("rotator", 0f, 0f, 0f));
        Add<animationController>(character, "animator_parent", "model");
    }

    // 6: the game.
    static void Arena()
    {
        // Each material is shared between the player controller and a renderer. When _healthBarMat
        // or _strangeTrailMat gets values, they show on the healthbar and trail lines of the
        // screen.
        Material healthBarMaterial = new(), trailMaterial = new();

        // Asset removes the template from the scene, so its own Start never runs and it is never
        // destroyed. Only copies made by Instantiate are woken, and only their Start schedules
        // their own end.
        var hitEffect = Asset(Make("hit", 0f, 0f, 0f).AddComponent<Particle>()).gameObject;
        var shootParticle = Asset(Make("shoot", 0f, 0f, 0f).AddComponent<Particle>()).gameObject;
        var bullet = Make("bullet", 0f, 0f, 0f);
        Add<Collider>(bullet, "radius", .3f, "isTrigger", true);
        // The light is a child of the bullet and is made before Asset is called. As a result, it
        // leaves the scene together with the bullet, and Instantiate's remap points each copy's
        // _light at that copy's own light.
        var bulletPrefab = Asset(Add<BulletBehaviour>(bullet, "_rigidbody", bullet.AddComponent<Rigidbody>(),
            "_light", Add<Light>(Make("light", 0f, 0f, 0f, bullet.transform), "intensity", 4f), "hitEffect", hitEffect));
        var enemy = Make("enemy", 0f, 0f, 0f);
        var enemyPrefab = Add<EnemyBehaviour>(enemy, "_health", 25f, "_rigidbody", enemy.AddComponent<Rigidbody>(), "_steerSpeed", 3f, "_steerForce", 10f);
        // The collider sits on the child "body", but Collider.Body walks up to the enemy's
        // Rigidbody. Touch therefore sends the messages to both body and enemy, and two colliders
        // under the same body never touch each other.
        Add<EnemyColliderProxy>(Make("body", 0f, 0f, 0f, enemy.transform), "_enemy", enemyPrefab).gameObject.AddComponent<Collider>();
        // This is called only after the body child exists, so the whole enemy tree leaves the
        // scene.
        Asset(enemyPrefab);

        var player = Make("player", 0f, 0f, 0f);
        // This sphere has the default radius of 0.5 and is not a trigger. Overlapping an enemy
        // body, which is also not a trigger, therefore gives OnCollisionStay rather than trigger
        // messages.
        player.AddComponent<Collider>();
        var model = Make("model", 0f, 0f, 0f, player.transform);
        var healthBar = Make("healthbar", 0f, 2.5f, 0f, player.transform);
        Add<Renderer>(healthBar, "material", healthBarMaterial);
        var rig = Make("rig", 0f, 0f, 0f);
        // The camera is a child of the rig, 12 up and 7 back, and is turned 60 degrees about x to
        // look down at the ground in front of the rig.
        var camera = Make("camera", 0f, 12f, -7f, rig.transform).AddComponent<Camera>();
        camera.transform.rotation = Quaternion.Euler(new Vector3(60f, 0f, 0f));
        var playerController = Add<PlayerController>(player, "_rigidBody", player.AddComponent<Rigidbody>(), "_bulletPrefab", bulletPrefab,
            "_bulletSpawnTransform", Make("spawn", 0f, 0f, .8f, player.transform).transform, "_cameraController", Add<CameraController>(rig, "_camera", camera),
            "shootParticle", shootParticle, "_animator", model.AddComponent<Animator>(), "_strangeTrailMat", trailMaterial,
            "_healthBarMat", healthBarMaterial, "_healthBar", healthBar, "_speed", 8f, "_rotationLerpSpeed", 10f, "_dashCooldown", 1f,
            "_critChance", 10f, "_killRestoresHealthValue", 10f, "_takeDamageCooldown", 1f, "_damageUpgradeValue", 5f,
            "_fireRateUpgradeValue", 1f, "_dashCooldownUpgradeValue", .2f, "_dashRangeUpgradeValue", 1f,
            "_killRestoreHealthUpgradeValue", 5f, "_piercingUpgradeValue", 1, "_critChanceUpgradeValue", 10f);
        // AttackClip looks up the Animator and the AnimEventProxy on its own object. All three
        // must therefore share the model object.
        Add<AnimEventProxy>(model, "_playerController", playerController);
        model.AddComponent<AttackClip>();

        var trail = Make("trail", 0f, 0f, 0f);
        // LineRenderer derives from Renderer, so its material field is set here. Giving it the
        // shared trailMaterial puts the trail's material values on the screen.
        var strangeTrail = Add<StrangeTrailBehaviour>(trail, "_lineRenderer", Add<LineRenderer>(trail, "material", trailMaterial));
        var joyFireObject = Make("joyfire", 0f, 0f, 29f);
        // A trigger of radius 3 at z = 29. A player sphere of radius 0.5 overlaps it once its
        // centre is within 3.5.
        Add<Collider>(joyFireObject, "radius", 3f, "isTrigger", true);
        var joyFire = Add<JoyFire>(joyFireObject, "_strangeTrailBehaviour", strangeTrail);
        Add<canvas_control>(joyFireObject, "popUp", Make("popup", 0f, 3f, 0f, joyFireObject.transform).AddComponent<Canvas>(), "range", 6f);

        var ui = Make("ui", 0f, 0f, 0f);
        var upgradeCanvas = Make("upgrade", 0f, 0f, 0f, ui.transform);
        upgradeCanvas.AddComponent<Canvas>();
        // The text objects are named "left" and "right", and the buttons added below are on the
        // same objects. So `click left` finds the button by the text's name.
        var left = Make("left", -1f, 0f, 0f, upgradeCanvas.transform).AddComponent<TextMeshProUGUI>();
        var right = Make("right", 1f, 0f, 0f, upgradeCanvas.transform).AddComponent<TextMeshProUGUI>();
        var uiManager = Add<UIManager>(ui, "_upgradeCanvas", upgradeCanvas, "_tmpLeft", left, "_tmpRight", right);
        Add<Button>(left.gameObject, "onClick", (Action)uiManager.OnLeftUpgradeButtonPressed);
        Add<Button>(right.gameObject, "onClick", (Action)uiManager.OnRightUpgradeButtonPressed);

        var statue = Add<DitherByCameraDistance>(Make("statue", -6f, 0f, 6f), "MinDistance", .1f, "MaxDistance", 100f, "DitherSize", .01f);
        Add<Renderer>(Make("stone", 0f, 1f, 0f, statue.transform), "material", new Material());
        Add<PingPongMove>(Make("platform", 6f, 0f, 6f), "m_movement", new Vector3(0f, 0f, 3f));
        var sword = Add<sinusMove>(Make("sword", -6f, 1f, 12f), "freaquancy", 2f, "magnitude", .5f, "randomizer", true, "sinuser", true);
        Add<swordEntity>(sword.gameObject, "basevalue", 2f, "rotateMultiplier", 3f, "followMutiplier", .5f);

        // The game manager is made last, after every object it is given.
        Add<GameManager>(Make("game", 0f, 0f, 0f), "_playerController", playerController, "_joyFire", joyFire, "_uiManager", uiManager,
            "_enemyPrefab", enemyPrefab, "_enemySpawnCooldown", 1f);
    }

    static GameObject Make(string name, float x, float y, float z, Transform parent = null)
    {
        // SetParent comes before localPosition, so x, y and z are relative to the parent. For
        // example, "spawn" sits 0.8 ahead of the player's origin, and a null parent leaves the
        // object at the root.
        var g = new GameObject(name);
        g.transform.SetParent(parent);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    // Adds a component with its serialized fields: name, value, name, value...
    static T Add<T>(GameObject g, params object[] fields) where T : Component, new()
    {
        var component = g.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, fields[i + 1]);
        return component;
    }

    static T Asset<T>(T prefab) where T : Component
    {
        Engine.Asset(prefab.gameObject);
        return prefab;
    }
}

// A UI button: the host presses it with `click NAME` while it is shown.
public class Button : MonoBehaviour
{
    public Action onClick;
}

// The attack clip (an asset): while attack is set, its event calls ShootEvent once a cycle of one second, the
// cycle sped up by the float shootMultiplier.
public class AttackClip : MonoBehaviour
{
    float _untilEvent;

    void Update()
    {
        var animator = GetComponent<Animator>();
        if (!animator.GetBool("attack"))
        {
            _untilEvent = 0f;
            return;
        }
        if (_untilEvent <= 0f)
        {
            GetComponent<AnimEventProxy>().ShootEvent();
            _untilEvent += 1f;
        }
        _untilEvent -= Time.deltaTime * animator.GetFloat("shootMultiplier");
    }
}

// A particle effect (blank art) that ends itself after its one-second lifetime, as Unity's particle systems do.
public class Particle : MonoBehaviour
{
    void Start() => Destroy(gameObject, 1f);
}
