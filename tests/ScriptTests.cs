using System;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScriptTests
{
    private static void Run(float seconds)
    {
        // Runs round(seconds x 60) frames; e.g. 0.35 s is 21 frames.
        for (int i = 0; i < Math.Round(seconds * 60); i++)
        {
            Engine.Step(1f / 60);
        }
    }

    private static Transform Title<T>() where T : MonoBehaviour, new()
    {
        Engine.Reset();
        TitleDirector.game_mode = "Story";
        GameObject title = new GameObject("Level");
        // The start at (3, 3, 3) shows which scripts move the title in their first second and
        // which leave it where it is.
        title.transform.position = new Vector3(3, 3, 3);
        title.AddComponent<T>();
        Run(1f);
        return title.transform;
    }

    [Fact]
    public void TestSceneTurnsOneDegreeAboutYEveryFrame()
    {
        Engine.Reset();
        GameObject cube = new GameObject("Cube");
        cube.AddComponent<TestScene>();
        Run(3f / 60);
        // Three frames at -1 degree each.
        Assert.Equal(-3f, cube.transform.localRotation.eulerAngles.y, 3);
    }

    [Fact]
    public void LevelTitleWaitsASecondAtTheCentreThenFliesInQuadAndShrinks()
    {
        Transform title = Title<PresentLevelController>();
        Assert.Equal(new Vector3(0, 0, -2), title.position);
        Run(0.35f);
        Assert.InRange(title.position.x, -2.5f, -1.8f); // InQuad: a quarter of the way at half time
        Assert.InRange(title.localScale.x, 0.55f, 0.7f);
        Run(0.4f);
        Assert.Equal(new Vector3(-8.5f, 5.3f, -2), title.position);
        Assert.Equal(0.25f, title.localScale.x, 3);
    }

    [Fact]
    public void BonusLevelTitleFliesToItsCornerAfterASecond()
    {
        Transform title = Title<PresentBonusLevelController>();
        // Unlike the level title, the bonus title stays at its start for the first second.
        Assert.Equal(new Vector3(3, 3, 3), title.position);
        Run(0.75f);
        Assert.Equal(new Vector3(-8.5f, 4.5f, -2), title.position);
        Assert.Equal(0.3f, title.localScale.x, 3);
    }
}
