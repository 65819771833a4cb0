// The host's part: builds in code the game scene that Unity would load (placeholder art) and runs its frames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class GameScene
{
    /// <summary>
    /// Length of one frame in seconds; Wait and Click step the engine by this much, and Engine.Step
    /// multiplies it by Time.timeScale.
    /// </summary>
    public const float step = 1f / 60;

    /// <summary>
    /// Reset comes first, so a second Build starts with an empty scene, no tweens or coroutines,
    /// and time at zero. Nothing here runs a script: each added behaviour gets Start on the first
    /// Engine.Step, so every field set below is in place by then.
    /// </summary>
    public static void Build(string mode, int lv)
    {
        Engine.Reset();
        TitleDirector.game_mode = mode;

        GameObject camera = Make("Main Camera", new Vector3(0, 0, -10));
        // Camera.main finds the camera by this tag. Click and PlayerController both convert points
        // through it.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        Make("GameDirector", new Vector3()).AddComponent<GameDirector>().lv = lv;
        Make("BallDirector", new Vector3()).AddComponent<BallDirector>().waypoints = Path();

        BallGenerator ballgen = Make("BallGenerator", new Vector3()).AddComponent<BallGenerator>();
        // Ball templates are prefabs and stay out of the scene. Only copies made by Instantiate
        // take part, because a copy does not carry the prefab flag.
        ballgen.ball_prefab = Ball("Ball", "Ball", null);
        ballgen.ball_head_prefab = Ball("Head", "Ball_Head", new Material { name = "ball_Head" });
        ballgen.ball_tail_prefab = Ball("Tail", "Untagged", new Material { name = "ball_Tail" });
        // Status reads the letter at index 5 of these names, so each name keeps the five-character
        // "ball_" prefix.
        ballgen.ball_mat = new[] { "ball_R", "ball_G", "ball_B", "ball_P" }.Select(n => new Material { name = n }).ToArray();
        ballgen.sball_prefab = Prefab("SBall", "SBall");
        // Status reads the sprite name from a child named SBall through this SpriteRenderer.
        ballgen.sball_prefab.AddComponent<SpriteRenderer>();

        GameObject effect = Make("Effect", new Vector3());
        ParticleController particles = effect.AddComponent<ParticleController>();
        particles.explosion_R = Prefab("Explosion_R", "Untagged");
        particles.explosion_G = Prefab("Explosion_G", "Untagged");
        particles.explosion_B = Prefab("Explosion_B", "Untagged");
        particles.explosion_P = Prefab("Explosion_P", "Untagged");
        particles.explosion_T = Prefab("Explosion_T", "Untagged");
        particles.explosion_Bomb = Prefab("Explosion_Bomb", "Untagged");
        ScoreController score = effect.AddComponent<ScoreController>();
        score.normal_point = Prefab("NormalPoint", "Untagged");
        score.combo_point = Prefab("ComboPoint", "Untagged");
        // ComboPoint writes its text into the TextMesh of each copy, and a copy carries the
        // template's components, so the template needs one.
        score.combo_point.AddComponent<TextMesh>();
        score.bomb_point = Prefab("BombPoint", "Untagged");

        GameObject soundpool = Make("SoundPool", new Vector3());
        // SoundPoolController looks up the AudioSource on its own object, so both go on the same
        // one.
        soundpool.AddComponent<AudioSource>();
        SoundPoolController sounds = soundpool.AddComponent<SoundPoolController>();
        sounds.se_obstacle = new AudioClip { name = "obstacle" };
        sounds.se_ball_inserting = new AudioClip { name = "ball_inserting" };
        sounds.se_n_ball_destroy = new AudioClip { name = "n_ball_destroy" };
        sounds.se_b_ball_destroy = new AudioClip { name = "b_ball_destroy" };

        Make("Player", new Vector3(0, 0, -1)).AddComponent<PlayerController>();
        // The fill starts empty; Status prints it with two decimals.
        Make("Process", new Vector3(0, 5.7f, -2)).AddComponent<Image>().fillAmount = 0f;
        Make("Level", new Vector3(-8.5f, 5.3f, -2)).AddComponent<PresentLevelController>();
        // AddComponent returns the collider, so the tag is set through its gameObject.
        Make("Start_Point", new Vector3(-11.5f, 5, 0)).AddComponent<Collider>().gameObject.tag = "Start_Point";
        Make("Stage", new Vector3(0, -2.5f, 0)).AddComponent<Collider>().gameObject.tag = "Stage";
    }

    // About 100 units: waypoints 0 to 14 off screen, on screen from x = -11.5 (the Start_Point), round to the hole at (6, -2).
    private static List<Vector3> Path()
    {
        List<Vector3> path = new List<Vector3>();
        for (int i = 0; i <= 14; i++)
        {
            // Fifteen points 20.6 / 14 = 1.47 units apart on y = 5: i = 0 gives x = -37, and i =
            // 14 gives x = -16.4.
            path.Add(new Vector3(-37f + i * 20.6f / 14, 5, 0));
        }
        path.AddRange(new[] { -11.5f, -7f, -3f, 1f, 5f }.Select(x => new Vector3(x, 5, 0)));
        // Angles 60, 30, 0, -30, -60 and -90 give six points. At 60 the point is (7.875, 4.36); at
        // -90 it is (5.5, -4.5), where the bottom run at y = -4.5 begins.
        Arc(path, 5.5f, 0.25f, 4.75f, 60, -90);
        path.AddRange(new[] { 1.5f, -2.5f, -6.5f }.Select(x => new Vector3(x, -4.5f, 0)));
        // From -120 down to -270 also gives six points. The angle -270 ends at (-7, -1.25 + 3.25)
        // = (-7, 2), the height of the next straight run.
        Arc(path, -7f, -1.25f, 3.25f, -120, -270);
        path.AddRange(new[] { -3f, 1f, 5f }.Select(x => new Vector3(x, 2, 0)));
        // The last angle, -90, gives (6, 0 - 2) = (6, -2).
        Arc(path, 6f, 0f, 2f, 60, -90);
        return path;
    }

    // Points on a circle every 30 degrees, clockwise from one angle to the other.
    private static void Arc(List<Vector3> path, float x, float y, float r, int from, int to)
    {
        // Counts down by 30 while a >= to, so from must not be below to. A to that is not a
        // multiple of 30 below from is not reached: 60 to -100 stops at -90.
        for (int a = from; a >= to; a -= 30)
        {
            path.Add(new Vector3(x + r * (float)Math.Cos(a * Math.PI / 180), y + r * (float)Math.Sin(a * Math.PI / 180), 0));
        }
    }

    private static GameObject Make(string name, Vector3 position)
    {
        GameObject made = new GameObject(name);
        made.transform.position = position;
        return made;
    }

    /// <summary>
    /// The prefab flag keeps the object out of Find, the scripts' messages and triggers. Copy does
    /// not carry it, so Instantiate gives a live object.
    /// </summary>
    private static GameObject Prefab(string name, string tag) => new GameObject(name) { prefab = true, tag = tag };

    // A ball: its script and collider, and the model "Ball" that rolls.
    private static GameObject Ball(string name, string tag, Material material)
    {
        GameObject ball = Prefab(name, tag);
        ball.AddComponent<BallController>();
        ball.AddComponent<Collider>();
        // The model is a child named Ball. Status reaches its material through
        // transform.Find("Ball"), and as a child it is gone once its parent is destroyed.
        GameObject model = new GameObject("Ball");
        model.transform.parent = ball.transform;
        model.AddComponent<BallRotation>();
        model.AddComponent<MeshRenderer>().material = material; // the ball's is set by BallGenerator
        return ball;
    }

    public static void Wait(float seconds)
    {
        // Runs Math.Round(seconds / step) frames. For example, 0.5 s is 30 frames, 0.01 s rounds
        // 0.6 up to 1, and zero or a negative time runs none.
        for (int i = 0; i < Math.Round(seconds / step); i++)
        {
            Engine.Step(step);
        }
    }

    // The player's click at a world point, then one frame.
    public static void Click(float x, float y)
    {
        // The world point goes to screen pixels through Camera.main, and PlayerController maps it
        // back with ScreenToWorldPoint. The press lasts only for the single Step below, which
        // clears it at its end.
        Input.Click(Camera.main.WorldToScreenPoint(new Vector3(x, y, 0)));
        Engine.Step(step);
    }

    public static string Status()
    {
        // Destroyed balls count as false and are skipped.
        IEnumerable<string> chain = GameObject.Find("BallDirector").GetComponent<BallDirector>().ball.Where(b => b).Select(b =>
        {
            // H for the head tag and T for the tail tag. Otherwise it is the character at index 5
            // of the model's material name: the copy read here has a name like "ball_G
            // (Instance)", which gives G.
            string letter = b.CompareTag("Ball_Head") ? "H" : b.CompareTag("Ball_Tail") ? "T"
                : b.transform.Find("Ball").GetComponent<MeshRenderer>().material.name.Substring(5, 1);
            Transform icon = b.transform.Find("SBall");
            // A ball without an SBall child gets no mark; one whose sprite is null gets "[]".
            string mark = icon == null ? "" : "[" + icon.GetComponent<SpriteRenderer>().sprite?.name + "]";
            return $"{letter}{mark}({b.transform.position.x:F1},{b.transform.position.y:F1})";
        });
        GameDirector game = GameObject.Find("GameDirector").GetComponent<GameDirector>();
        // The line gives time, game state, score and fill, then each ball as letter, mark and
        // position to one decimal, for example R(1.0,5.0).
        return $"{Time.time:F2}s {game.game} score {game.score}"
            + $" fill {GameObject.Find("Process").GetComponent<Image>().fillAmount:F2} | " + string.Join(" ", chain);
    }
}
