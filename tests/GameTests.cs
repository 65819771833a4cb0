using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game played through the example's scene and the real scripts on the stand-in's frame loop.
public class GameTests
{
    /// <summary>
    /// Each access searches the scene by name again, so these follow the scene the latest Build
    /// made and never hold an object from an earlier one.
    /// </summary>
    private static GameDirector Game => GameObject.Find("GameDirector").GetComponent<GameDirector>();
    private static BallDirector Director => GameObject.Find("BallDirector").GetComponent<BallDirector>();
    private static BallGenerator Generator => GameObject.Find("BallGenerator").GetComponent<BallGenerator>();
    /// <summary>
    /// Chain[0] leads and is the one checked at the hole; the coloured balls start at index 1, and
    /// the tail, when there is one, is last.
    /// </summary>
    private static List<GameObject> Chain => Director.ball;

    /// <summary>
    /// Steps one GameScene.step at a time until done holds or about seconds / step frames have run,
    /// then asserts done, so a stalled condition fails with its time budget instead of hanging.
    /// </summary>
    private static void WaitUntil(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds / GameScene.step && !done(); i++)
        {
            Engine.Step(GameScene.step);
        }
        Assert.True(done(), "not done after " + seconds + " s");
    }

    /// <summary>
    /// Replaced on each Play call; the tests search it for the "sound: ..." lines that AudioSource
    /// writes.
    /// </summary>
    private static StringWriter log;

    /// <summary>
    /// The loaded ball is the only Ball-tagged object with a parent; Single throws unless exactly
    /// one exists.
    /// </summary>
    private static GameObject Gun => GameObject.FindGameObjectsWithTag("Ball").Single(b => b.transform.parent != null);
    private static BallController Script(GameObject ball) => ball.GetComponent<BallController>();
    /// <summary>
    /// A ball's colour is the material on its child named Ball, so colours are compared by that
    /// material's name.
    /// </summary>
    private static MeshRenderer Model(GameObject ball) => ball.transform.Find("Ball").GetComponent<MeshRenderer>();
    private static bool Alive(GameObject ball) => ball;

    // The scene with its settings, from the random seed on, until play; what the game writes goes to the log.
    private static void Play(string mode, int lv, int seed, Action<BallGenerator> settings)
    {
        Console.SetOut(log = new StringWriter());
        GameScene.Build(mode, lv);
        // Seeding after the build makes the random draws from here on repeat for the same seed.
        UnityEngine.Random.InitState(seed);
        settings(Generator);
        WaitUntil(() => Game.game == GameDirector.GAME.PLAY, 10f);
        // A tenth of a second more starts each test a little way into play.
        GameScene.Wait(0.1f);
    }

    // Paints balls k - 1 to k + 2 and the loaded ball; colours are indexes of ball_mat (R G B P).
    private static void Paint(int k, params int[] colours)
    {
        // colours[0] to colours[3] go to Chain[k - 1] to Chain[k + 2]; e.g. Paint(6, 1, 0, 0, 2,
        // 0) gives G R R B on balls 5 to 8 and a red in the gun.
        for (int i = 0; i < 4; i++)
        {
            Model(Chain[k - 1 + i]).material = Generator.ball_mat[colours[i]];
        }
        Model(Gun).material = Generator.ball_mat[colours[4]];
    }

    // Clicks on the ball, a little ahead of it on the top run where the chain runs towards +x, and lets the shot land.
    private static void ShootAt(GameObject ball, float ahead = 0.15f)
    {
        // Half a second lets the shot fly and land, and lets any insertion and match play out
        // before the test reads the chain.
        GameScene.Click(ball.transform.position.x + ahead, ball.transform.position.y);
        GameScene.Wait(0.5f);
    }

    /// <summary>
    /// Straight-line distance from ball i to the ball in front of it; i must be at least 1.
    /// </summary>
    private static float Gap(int i) => (Chain[i - 1].transform.position - Chain[i].transform.position).magnitude;

    [Theory]
    [InlineData("Story", 3, 0.0095f)]
    [InlineData("Challenge", 1, 0.010105f)]
    public void StartLaysTheChainOutAndRollsItInSixTimesAsFastUntilPlay(string mode, int lv, float spacing)
    {
        GameScene.Build(mode, lv);
        GameScene.Wait(0.02f);
        float length = Chain[0].GetComponent<BallController>().t.PathLength();
        Assert.Equal(Generator.init_ball_count + 1, Chain.Count);
        // Spacing is a fraction of the path length L; e.g. Story 3 lays balls 0.0095 L apart,
        // checked to one decimal.
        Assert.All(Enumerable.Range(1, 20), i => Assert.Equal(spacing * length, Gap(i), 1));
        Assert.Equal(GameDirector.GAME.READY, Game.game);

        Vector3 before = Chain[0].transform.position;
        GameScene.Wait(1f);
        // In READY the head covers about 6 L / 140 in a second, against L / 140 once PLAY starts.
        Assert.Equal(6 * length / 140, (Chain[0].transform.position - before).magnitude, 1);

        WaitUntil(() => Game.game == GameDirector.GAME.PLAY, 10f);
        Assert.InRange(Chain[17].transform.position.x, -12.6f, -12.3f); // ball 17 meets the Start_Point at x = -11.5
        before = Chain[0].transform.position;
        GameScene.Wait(1f);
        Assert.Equal(length / 140, (Chain[0].transform.position - before).magnitude, 1);
    }

    [Fact]
    public void FeedAddsBallsAtTheBackUntilTheStoryLimitThenATail()
    {
        GameScene.Build("Story", 3);
        Generator.add_ball_limit = 30;
        Generator.different_color_ball = true;
        WaitUntil(() => Game.game == GameDirector.GAME.PLAY, 10f);
        GameScene.Wait(0.05f);
        // Soon after PLAY, 4 to 8 balls still sit at x <= -13, far left, where new ones join the
        // chain.
        Assert.InRange(Chain.Count(b => b.transform.position.x <= -13f), 4, 8);
        // The Process bar shows the chain count over add_ball_limit; e.g. 24 balls against a limit
        // of 30 shows 0.8.
        Assert.Equal((float)Chain.Count / 30, GameObject.Find("Process").GetComponent<Image>().fillAmount, 3);

        GameScene.Wait(20f);
        // With the limit at 30 the chain stops at 31 entries, the last one the Ball_Tail.
        Assert.Equal(31, Chain.Count);
        Assert.True(Chain[30].CompareTag("Ball_Tail"));
        Assert.Equal(1f, GameObject.Find("Process").GetComponent<Image>().fillAmount);
        string[] added = Chain.Skip(21).Take(9).Select(b => b.transform.Find("Ball").GetComponent<MeshRenderer>().material.name).ToArray();
        // With different_color_ball set, each added ball's material differs from the one added
        // before it.
        Assert.All(Enumerable.Range(1, 8), i => Assert.NotEqual(added[i - 1], added[i]));

        // Challenge does not stop at the limit: the chain grows past 30 and never gets a tail.
        GameScene.Build("Challenge", 1);
        Generator.add_ball_limit = 30;
        WaitUntil(() => Game.game == GameDirector.GAME.PLAY, 10f);
        GameScene.Wait(20f);
        Assert.InRange(Chain.Count, 40, 60);
        Assert.DoesNotContain(Chain, b => b.CompareTag("Ball_Tail"));
    }

    [Fact]
    public void EachBallFollowsTheOneBeforeItAtAGapOfAbout094()
    {
        GameScene.Build("Story", 10); // laid out 0.8 apart
        WaitUntil(() => Game.game == GameDirector.GAME.PLAY, 10f);
        Assert.InRange(Gap(10), 0.75f, 0.85f);
        GameScene.Wait(15f);
        // Balls laid out 0.8 apart close up to 0.93 to 0.97 after 15 s of play.
        Assert.All(Enumerable.Range(1, 20), i => Assert.InRange(Gap(i), 0.93f, 0.97f));
    }

    [Fact]
    public void WhenTheHeadReachesTheHoleTheGameIsOverAndTheChainRushesIn()
    {
        Play("Story", 3, 1, g => { });
        ShootAt(Chain[8]); // an inserted ball has no OnComplete of its own
        WaitUntil(() => Game.game == GameDirector.GAME.OVER, 100f);
        // The head stops on the hole point (6, -2).
        Assert.Equal(0f, (new Vector3(6, -2, 0) - Chain[0].transform.position).magnitude, 2);
        GameScene.Wait(0.05f);
        // Every ball behind the head that still exists switches to GAMEOVER.
        Assert.All(Chain.Skip(1).Where(b => b), b => Assert.Equal(BallController.STATE.GAMEOVER, Script(b).state));
        GameScene.Wait(20f); // 80 units at six times the speed
        // Only Chain[0] remains alive, and no Ball-tagged object is left in the scene.
        Assert.Equal(new[] { Chain[0] }, Chain.Where(b => b));
        Assert.Empty(GameObject.FindGameObjectsWithTag("Ball"));
    }

    [Fact]
    public void AClickShootsTheLoadedBallAMissGoesOffScreenAndTheObstacleBlowsItUp()
    {
        Play("Story", 3, 1, g => { });
        GameObject shot = Gun;
        Assert.Equal(BallController.STATE.LOADGUN, Script(shot).state);
        // Click coordinates are world units; the shot leaves the gun at once, unparented and in
        // SHOOT.
        GameScene.Click(-10f, -0.6f);
        Assert.Null(shot.transform.parent);
        Assert.Equal(BallController.STATE.SHOOT, Script(shot).state);
        GameScene.Wait(0.2f);
        // After 0.2 s the miss is between x = -6 and -4, and the gun already holds a new ball.
        Assert.InRange(shot.transform.position.x, -6f, -4f);
        Assert.NotSame(shot, Gun);
        GameScene.Wait(0.3f);
        Assert.False(Alive(shot));

        shot = Gun;
        // The sixth character of the material name is the colour letter that names the explosion,
        // as in Explosion_R for red.
        string colour = Model(shot).material.name.Substring(5, 1);
        // A shot straight down at (0, -5) hits the obstacle, which destroys it with an explosion
        // of its colour and the obstacle sound.
        GameScene.Click(0f, -5f);
        GameScene.Wait(0.3f);
        Assert.False(Alive(shot));
        Assert.NotNull(GameObject.Find("Explosion_" + colour));
        Assert.Contains("sound: obstacle", log.ToString());
    }

    [Fact]
    public void InStoryWithTheTailInAndFiveOrFewerBallsTheLoadedBallTakesTheColourOfBall1()
    {
        // A single colour and a limit of 21 give an all-red chain that ends in a tail.
        Play("Story", 3, 1, g => { g.kinds_of_ball = 1; g.add_ball_limit = 21; });
        WaitUntil(() => Chain[20].transform.position.x > -10f, 20f);
        Paint(19, 1, 2, 3, 0, 0); // R R ... R G B P T
        // The red shot joins the red run, which vanishes and leaves Chain[0], the G B P balls and
        // the tail: five entries.
        ShootAt(Chain[5]);
        Assert.Equal(5, Chain.Count);
        GameScene.Click(-10f, -0.6f); // the red loaded before
        // Each newly loaded ball copies Chain[1]'s colour; repainting Chain[1] to G, B and P in
        // turn shows it follows the current colour.
        for (int i = 1; i <= 3; i++)
        {
            GameScene.Wait(0.2f);
            Assert.Equal(Model(Chain[1]).material.name, Model(Gun).material.name);
            Model(Chain[1]).material = Generator.ball_mat[i];
            GameScene.Click(-10f, -0.6f);
        }
    }

    [Fact]
    public void AShotIsInsertedThreeAlikeVanishAndTheFrontStopsUntilTheBackReachesIt()
    {
        Play("Story", 3, 1, g => { });
        // G R R B on balls 5 to 8 with a red shot at ball 6 makes three reds in a row.
        Paint(6, 1, 0, 0, 2, 0);
        List<GameObject> reds = new List<GameObject> { Chain[6], Chain[7], Gun };
        ShootAt(Chain[6]);
        Assert.Contains("sound: ball_inserting", log.ToString());
        Assert.Contains("sound: n_ball_destroy", log.ToString());
        Assert.DoesNotContain(reds, Alive);
        // Three balls at 100 each in a first combo make 300.
        Assert.Equal(300, Game.score);
        Assert.Equal("1 COMBO +300", GameObject.Find("ComboPoint").GetComponent<TextMesh>().text);
        Assert.Equal(3, GameObject.FindGameObjectsWithTag("Untagged").Count(g => g.name == "Explosion_R"));
        Assert.Equal(3, GameObject.FindGameObjectsWithTag("Untagged").Count(g => g.name == "NormalPoint"));

        // After the match the front stands still for a second while the gap at ball 6 is near 3;
        // five seconds in, the back has closed it and the head moves on.
        float head = Chain[0].transform.position.x;
        GameScene.Wait(1f);
        Assert.Equal(head, Chain[0].transform.position.x, 3);
        Assert.InRange(Gap(6), 2.5f, 3.5f);
        GameScene.Wait(4f);
        Assert.InRange(Gap(6), 0.9f, 1f);
        Assert.True(Chain[0].transform.position.x > head + 0.3f);
    }

    [Fact]
    public void AShotGoesInFrontOfOrBehindTheBallItHitsByTheSideItCameFrom()
    {
        Play("Story", 3, 1, g => { g.kinds_of_ball = 1; });
        // on the top half the chain runs towards +x, on the lower half towards -x
        (float x, float y, int place)[] shots = { (3, 5, 1), (-3.5f, 5, -1), (-3.5f, -4.5f, 1) };
        foreach ((float x, float y, int place) in shots)
        {
            GameObject ball = null;
            // Waits up to 80 s for some ball to come within 0.3 of the aiming point.
            WaitUntil(() => (ball = Chain.FirstOrDefault(b => (b.transform.position - new Vector3(x, y, 0)).magnitude < 0.3f)) != null, 80f);
            Model(Gun).material = Generator.ball_mat[1];
            GameObject shot = Gun;
            ShootAt(ball, 0f);
            // place is where the shot enters beside the ball hit: +1 right behind it, -1 right in
            // front.
            Assert.Equal(Chain.IndexOf(ball) + place, Chain.IndexOf(shot));
            float turn = shot.transform.Find("Ball").localRotation.eulerAngles.y; // the model rolls the other way on the lower half
            GameScene.Wait(GameScene.step);
            // IEEERemainder wraps the change into -180 to 180, so a turn across 0 or 360 degrees
            // still reads as 5 or -5.
            Assert.Equal(y < 0 ? -5 : 5, Math.IEEERemainder(shot.transform.Find("Ball").localRotation.eulerAngles.y - turn, 360), 2);
        }
    }

    [Fact]
    public void WhenBothSidesOfTheGapAreAlikeTheFrontRewindsAndANewMatchIsTheNextCombo()
    {
        Play("Story", 3, 1, g => { });
        // Balls 3 to 9 become B G G R R G P with a red shot, so the reds vanish and leave G G on
        // one side of the gap and G on the other.
        Paint(6, 1, 0, 0, 1, 0);
        Model(Chain[4]).material = Generator.ball_mat[1];
        Model(Chain[3]).material = Generator.ball_mat[2];
        Model(Chain[9]).material = Generator.ball_mat[3];
        List<GameObject> greens = new List<GameObject> { Chain[4], Chain[5], Chain[8] };
        float head = Chain[0].transform.position.x;
        ShootAt(Chain[6]);
        GameScene.Wait(1f);
        Assert.True(Chain[0].transform.position.x < head - 1f); // back at five times the speed
        Assert.DoesNotContain(greens, Alive);
        // The second combo doubles the points per ball: 300 for the reds plus 2 x 100 x 3 = 600
        // for the greens.
        Assert.Equal(300 + 2 * 100 * 3, Game.score);
        Assert.Equal("2 COMBO +600", GameObject.FindGameObjectsWithTag("Untagged").Last(g => g.name == "ComboPoint").GetComponent<TextMesh>().text);
    }

    [Fact]
    public void CompareBallCountsAlikeBallsOnBothSidesUpToBall1AndTheScreensEdge()
    {
        Play("Story", 3, 1, g => { g.kinds_of_ball = 1; });
        Model(Chain[2]).material = Generator.ball_mat[1];
        Model(Chain[7]).material = Generator.ball_mat[1];
        Assert.True(Director.CompareBall(4)); // G R [R] R R G
        // From ball 4 the run covers balls 3 to 6: destroy_index is its first ball, destroy_count
        // its length, 4.
        Assert.Equal((3, 4), (Director.destroy_index, Director.destroy_count));
        // Ball 2 is a green with no green beside it, so there is no match.
        Assert.False(Director.CompareBall(2));

        Model(Chain[2]).material = Generator.ball_mat[0];
        Model(Chain[7]).material = Generator.ball_mat[0];
        Assert.True(Director.CompareBall(3));
        // All red again, the run from ball 3 reaches back to ball 1 and forward only to balls at x
        // > -11, hence that count less one.
        Assert.Equal((1, Chain.Count(b => b.transform.position.x > -11f) - 1), (Director.destroy_index, Director.destroy_count));
    }

    // Makes the ball that carries a special one red between a green and a blue, with a red behind it and in the gun, and shoots.
    private static Vector3 SetOff(BallGenerator.SBall kind)
    {
        GameObject carrier = Chain.Single(b => Script(b).sball == kind);
        // Waits until the carrier is on the top run past x = -8, where ShootAt's lead towards +x
        // applies, before painting it.
        WaitUntil(() => carrier.transform.position.x > -8f && carrier.transform.position.y > 4.9f, 30f);
        Paint(Chain.IndexOf(carrier), 1, 0, 0, 2, 0);
        ShootAt(carrier);
        // Its position is read after the shot, where the match set the special ball off.
        return carrier.transform.position;
    }

    [Fact]
    public void TenSecondsIntoPlayASpecialBallComesAndAMatchedBombBlastsWhatIsWithinFourUnits()
    {
        // With seed 13 and pre_s_ball set to 3, the first special ball is a bomb.
        Play("Story", 3, 13, g => g.pre_s_ball = 3);
        GameScene.Wait(9.8f);
        Assert.DoesNotContain(Chain, b => Script(b).is_sball);
        GameScene.Wait(0.3f);
        GameObject carrier = Chain.Single(b => Script(b).is_sball);
        Assert.Equal(BallGenerator.SBall.BOMB, Script(carrier).sball);
        Assert.Equal("bomb", carrier.transform.Find("SBall").GetComponent<SpriteRenderer>().sprite.name);

        List<GameObject> before = Chain.ToList();
        Vector3 bomb = SetOff(BallGenerator.SBall.BOMB);
        List<GameObject> gone = before.Where(b => !Chain.Contains(b)).ToList();
        // Every removed ball lay within 4 units of the blast, and no ball within 3.5 of it stays
        // except those at x <= -10.
        Assert.All(gone, b => Assert.InRange((b.transform.position - bomb).magnitude, 0f, 4f));
        Assert.DoesNotContain(Chain, b => (b.transform.position - bomb).magnitude < 3.5f && b.transform.position.x > -10f);
        // 1000 plus 100 for each removed ball and one more; e.g. 6 removed gives 1700.
        Assert.Equal(1000 + 100 * (gone.Count + 1), Game.score);
        Assert.NotNull(GameObject.Find("Explosion_Bomb"));
        Assert.NotNull(GameObject.Find("BombPoint"));
        Assert.Contains("sound: b_ball_destroy", log.ToString());
        // gap is the first index whose ball did not directly follow its neighbour before the
        // blast.
        int gap = Enumerable.Range(1, Chain.Count - 1).First(i => before.IndexOf(Chain[i]) != before.IndexOf(Chain[i - 1]) + 1);
        Assert.Equal(gap, Director.destroy_index); // the rewind check looks across the blast's gap

        int count = Chain.Count;
        Director.SBallCheck(new Vector3(-14f, 5f, 0), BallGenerator.SBall.BOMB); // no ball on screen within four units
        Assert.Equal(count, Chain.Count);
    }

    private static float Speed(GameObject ball)
    {
        Vector3 before = ball.transform.position;
        GameScene.Wait(1f);
        // Straight-line distance covered in one second of game time.
        return (ball.transform.position - before).magnitude;
    }

    [Fact]
    public void TwentySecondsIntoPlayASnailComesThatSlowsTheChainForTenSecondsAndAutoIsOnForTen()
    {
        Play("Story", 3, 1, g => { });
        GameScene.Wait(19.8f);
        Assert.DoesNotContain(Chain, b => Script(b).sball == BallGenerator.SBall.SNAIL);
        GameScene.Wait(0.3f);
        // Normal speed is one path length per 140 s.
        float speed = Chain[0].GetComponent<BallController>().t.PathLength() / 140;
        SetOff(BallGenerator.SBall.SNAIL);
        // After the snail the chain moves at 0.7 of normal, measured on the auto carrier.
        Assert.Equal(0.7f * speed, Speed(Chain.Single(b => Script(b).sball == BallGenerator.SBall.AUTO)), 1);

        SetOff(BallGenerator.SBall.AUTO);
        Assert.True(Director.sball_auto);
        // Auto stays on at 9.5 s and is off at 10 s, when the chain is back to normal speed.
        GameScene.Wait(9.5f);
        Assert.True(Director.sball_auto);
        GameScene.Wait(0.5f);
        Assert.False(Director.sball_auto);
        Assert.Equal(speed, Speed(Chain[0]), 1);
    }

    [Fact]
    public void AfterATargetingBallTheNextShotClearsTheColourItHitsFromTheScreen()
    {
        // With seed 14 the first special ball is a targeting ball.
        Play("Story", 3, 14, g => g.pre_s_ball = 3);
        GameScene.Wait(10.1f);
        SetOff(BallGenerator.SBall.TARGETING);
        Assert.True(Director.sball_targeting);

        GameObject shot = Gun, target = Chain.First(b => b.CompareTag("Ball") && b.transform.position.x < 3f);
        string colour = Model(target).material.name;
        List<GameObject> before = Chain.ToList();
        int score = Game.score;
        // The next click clears the flag at once and gives the targeting mark to the shot.
        GameScene.Click(target.transform.position.x + 0.15f, target.transform.position.y);
        Assert.False(Director.sball_targeting);
        Assert.Equal(BallGenerator.SBall.TARGETING, Script(shot).sball);
        WaitUntil(() => !Alive(shot), 1f);
        List<GameObject> gone = before.Where(b => !Chain.Contains(b)).ToList();
        Assert.InRange(gone.Count, 2, 20);
        // Only balls of the target's colour were removed, none of that colour stays within |x| <
        // 9.9, and each removed ball scores 100.
        Assert.All(gone, b => Assert.Equal(colour, Model(b).material.name));
        Assert.DoesNotContain(Chain, b => b.CompareTag("Ball") && Model(b).material.name == colour && Math.Abs(b.transform.position.x) < 9.9f);
        Assert.Equal(score + 100 * gone.Count, Game.score);

        int count = Chain.Count;
        Director.DestroyBallTargeting(colour); // none of it left on screen
        Assert.Equal(count, Chain.Count);
    }

    [Fact]
    public void AfterATargetingShotTheFrontRewindsWhenTheBallsEitherSideOfItsGapAreAlike()
    {
        Play("Story", 3, 14, g => g.pre_s_ball = 3);
        GameScene.Wait(10.1f);
        SetOff(BallGenerator.SBall.TARGETING); // its match leaves a gap behind, and the front stopped
        GameObject target = Chain.First(b => b.CompareTag("Ball") && b.transform.position.x < 3f);
        for (int i = 1; i < Chain.Count; i++)
        {
            // With B and P alternating, the balls on either side of any single removed ball are
            // alike, and the target is the only red.
            Model(Chain[i]).material = Generator.ball_mat[2 + i % 2]; // B and P in turn
        }
        Model(target).material = Generator.ball_mat[0];
        float head = Script(Chain[0]).t.ElapsedPercentage();
        ShootAt(target);
        Assert.False(Alive(target));
        // The head's progress along its path drops, so the front has rewound.
        Assert.True(Script(Chain[0]).t.ElapsedPercentage() < head);
    }

    [Fact]
    public void StoryIsClearOnceTheTailIsInAndNoColouredBallIsLeftOnScreen()
    {
        // A single colour and a limit of 21 bring the tail in by the start of play; one red shot
        // clears every coloured ball on screen, and the game reports CLEAR within the half second
        // ShootAt waits.
        Play("Story", 3, 1, g => { g.kinds_of_ball = 1; g.add_ball_limit = 21; });
        Assert.True(Chain.Last().CompareTag("Ball_Tail"));
        Assert.Equal(GameDirector.GAME.PLAY, Game.game);
        ShootAt(Chain[5]);
        Assert.Equal(GameDirector.GAME.CLEAR, Game.game);
    }
}
