/*
 * Holds the game's state, level, destroyed-ball count and score, which AddPoint adds to. Once the
 * state becomes OVER, the next Update calls GameoverFwd on the BallDirector found at Start, and
 * the is_gameover flag stops it from being called again.
 */
using UnityEngine;

public class GameDirector : MonoBehaviour
{
    public enum GAME
    {
        READY,
        PLAY,
        OVER,
        CLEAR
    }

    public GAME game = GAME.READY;
    public int lv = 1;
    public int destroy_ball_count;
    public int score;

    private GameObject balldir;
    private bool is_gameover;

    void Start()
    {
        balldir = GameObject.Find("BallDirector");
    }

    void Update()
    {
        if (game == GAME.OVER && !is_gameover)
        {
            is_gameover = true;
            balldir.GetComponent<BallDirector>().GameoverFwd();
        }
    }

    public void AddPoint(int point)
    {
        score += point;
    }
}
