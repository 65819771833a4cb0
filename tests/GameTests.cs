using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game's jobs, through the example's scene and the real scripts on the stand-in's frame loop.
public class GameTests
{
    private static GameDirector Game => GameObject.Find("GameDirector").GetComponent<GameDirector>();
    private static BallDirector Director => GameObject.Find("BallDirector").GetComponent<BallDirector>();
    private static BallGenerator Generator => GameObject.Find("BallGenerator").GetComponent<BallGenerator>();
    private static List<GameObject> Chain => Director.ball;

    private static void WaitUntil(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds / GameScene.step && !done(); i++)
        {
            Engine.Step(GameScene.step);
        }
        Assert.True(done(), "not done after " + seconds + " s");
    }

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
        Assert.All(Enumerable.Range(1, 20), i => Assert.Equal(spacing * length, Gap(i), 1));
        Assert.Equal(GameDirector.GAME.READY, Game.game);

        Vector3 before = Chain[0].transform.position;
        GameScene.Wait(1f);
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
        Assert.InRange(Chain.Count(b => b.transform.position.x <= -13f), 4, 8);
        Assert.Equal((float)Chain.Count / 30, GameObject.Find("Process").GetComponent<Image>().fillAmount, 3);

        GameScene.Wait(20f);
        Assert.Equal(31, Chain.Count);
        Assert.True(Chain[30].CompareTag("Ball_Tail"));
        Assert.Equal(1f, GameObject.Find("Process").GetComponent<Image>().fillAmount);
        string[] added = Chain.Skip(21).Take(9).Select(b => b.transform.Find("Ball").GetComponent<MeshRenderer>().material.name).ToArray();
        Assert.All(Enumerable.Range(1, 8), i => Assert.NotEqual(added[i - 1], added[i]));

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
        Assert.All(Enumerable.Range(1, 20), i => Assert.InRange(Gap(i), 0.93f, 0.97f));
    }

    [Fact]
    public void WhenTheHeadReachesTheHoleTheGameIsOverAndTheChainRushesIn()
    {
        GameScene.Build("Story", 3);
        WaitUntil(() => Game.game == GameDirector.GAME.OVER, 100f);
        GameScene.Wait(0.05f);
        Assert.Single(Chain);
        Assert.Equal(0f, (new Vector3(6, -2, 0) - Chain[0].transform.position).magnitude, 2);
        Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Ball"));
        GameScene.Wait(20f); // 80 units at six times the speed
        Assert.DoesNotContain(GameObject.FindGameObjectsWithTag("Ball"), b => b.transform.parent == null);
    }
}
