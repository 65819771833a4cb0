/*
 * Builds the ball chain held by BallDirector, keeps feeding it during play, and makes the balls
 * the player shoots. Start creates the initial chain at waypoints[0] and asks BallDirector to play
 * it. During PLAY, Update runs two timers that attach special-ball markers to chain balls, then
 * adds a ball whenever few are waiting off screen. BallAdd changes with TitleDirector.game_mode:
 * Story stops after add_ball_limit balls, adds one tail and fills a progress bar, while Challenge
 * has no limit. The sball flags on BallDirector are shared state: this class sets the _exist
 * flags, and BallDirector clears them.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;

public class BallGenerator : MonoBehaviour
{
    /// <summary>
    /// Special-ball kinds. Update maps its own roll of 0 to 3 onto BOMB, LIGNTNING, TARGETING and
    /// AUTO, while SNAIL has a separate timer.
    /// </summary>
    public enum SBall
    {
        NONE = 0, BOMB, SNAIL, LIGNTNING, TARGETING, AUTO, NUM,
    }

    /// <summary>
    /// add_ball_count includes the initial balls. With init_ball_count 20, it is already 21 before
    /// play starts.
    /// </summary>
    public int add_ball_limit = 100;
    public int add_ball_count;
    public int init_ball_count = 20;
    /// <summary>
    /// Colour slot of the last added chain ball, used to avoid repeats when different_color_ball is
    /// set.
    /// </summary>
    public int pre_create_ball_color;
    public int kinds_of_ball = 4;
    public int pre_s_ball;
    public GameObject ball_prefab;
    public GameObject ball_head_prefab;
    public GameObject ball_tail_prefab;
    public GameObject sball_prefab;
    /// <summary>
    /// Colour materials indexed by the random roll, so kinds_of_ball must not exceed the array
    /// length.
    /// </summary>
    public Material[] ball_mat = new Material[4];
    public bool different_color_ball;

    private GameObject balldir;
    private GameObject player;
    private GameObject gamedir;
    private GameObject pb;

    /// <summary>
    /// Elapsed counters start partly filled, so the first general special comes after 10 s of play
    /// and the first snail after 20 s.
    /// </summary>
    private float sball_gen_time = 20f;
    private float sball_gen_d_time = 10f;
    private float sball_snail_gen_time = 50f;
    private float sball_snail_gen_d_time = 30f;

    void Start()
    {
        balldir = GameObject.Find("BallDirector");
        player = GameObject.Find("Player");
        gamedir = GameObject.Find("GameDirector");
        pb = GameObject.Find("Process");

        InitBallCreate();
    }

    void Update()
    {
        if (gamedir.GetComponent<GameDirector>().game == GameDirector.GAME.PLAY)
        {
            // Snail spawning needs the timer to be full and no snail active or on the chain. If
            // blocked, the timer keeps running, so it spawns as soon as that condition is met.
            if (sball_snail_gen_d_time >= sball_snail_gen_time
                && gamedir.GetComponent<GameDirector>().game == GameDirector.GAME.PLAY
                && !balldir.GetComponent<BallDirector>().sball_snail
                && !balldir.GetComponent<BallDirector>().sball_snail_exist)
            {
                SBallGen(SBall.SNAIL);

                balldir.GetComponent<BallDirector>().sball_snail_exist = true;
                sball_snail_gen_d_time = 0;
            }
            else
            {
                sball_snail_gen_d_time += Time.deltaTime;
            }

            // Once the timer is full, it is neither reset nor advanced until a special can spawn,
            // which requires no active effect and no special of these kinds on the chain.
            if (sball_gen_d_time >= sball_gen_time)
            {
                if (gamedir.GetComponent<GameDirector>().game == GameDirector.GAME.PLAY)
                {
                    if (!balldir.GetComponent<BallDirector>().sball_lightning && !balldir.GetComponent<BallDirector>().sball_targeting
                    && !balldir.GetComponent<BallDirector>().sball_auto && !balldir.GetComponent<BallDirector>().sball_bomb
                    && !balldir.GetComponent<BallDirector>().sball_lightning_exist && !balldir.GetComponent<BallDirector>().sball_targeting_exist
                    && !balldir.GetComponent<BallDirector>().sball_auto_exist && !balldir.GetComponent<BallDirector>().sball_bomb_exist)
                    {
                        // Rolls 0 to 3 and steps to the next value on a repeat. For example, with
                        // a previous roll of 3, a roll of 3 becomes 0.
                        int sball = Random.Range(0, 4);
                        if (sball == pre_s_ball)
                        {
                            sball = (sball + 1) % 4;
                        }
                        switch (sball)
                        {
                            case 0:
                                SBallGen(SBall.BOMB);

                                balldir.GetComponent<BallDirector>().sball_bomb_exist = true;
                                break;
                            case 1:
                                SBallGen(SBall.LIGNTNING);

                                balldir.GetComponent<BallDirector>().sball_lightning_exist = true;
                                break;
                            case 2:
                                SBallGen(SBall.TARGETING);

                                balldir.GetComponent<BallDirector>().sball_targeting_exist = true;
                                break;
                            case 3:

                                SBallGen(SBall.AUTO);

                                balldir.GetComponent<BallDirector>().sball_auto_exist = true;

                                break;
                            default:
                                break;
                        }
                        sball_gen_d_time = 0;
                        pre_s_ball = sball;
                    }
                }
            }
            else
            {
                sball_gen_d_time += Time.deltaTime;
            }

            if (gamedir.GetComponent<GameDirector>().game != GameDirector.GAME.PLAY)
            {
                GameObject[] Deletedballs = GameObject.FindGameObjectsWithTag("SBall");
                for (int i = 0; i < Deletedballs.Length; i++)
                {
                    Destroy(Deletedballs[i]);
                }
            }

            // Counts balls at the back of the list that are still at x ≤ −13, queued off screen,
            // stopping at the head. While seven or fewer are queued, one ball is added each frame.
            // With fewer than 7 entries in total, a ball is always added.
            if (balldir.GetComponent<BallDirector>().ball.Count >= 7)
            {
                int throughcount = 0;
                int index = balldir.GetComponent<BallDirector>().ball.Count - 1;
                while (balldir.GetComponent<BallDirector>().ball[index].transform.position.x <= -13f)
                {
                    throughcount++;
                    index--;
                    if (index == 0)
                    {
                        break;
                    }
                }
                if (throughcount <= 7)
                {
                    BallAdd("Ball");
                }
            }
            else
            {
                BallAdd("Ball");
            }
        }
    }

    /// <summary>
    /// Attaches a special marker to a random chain ball, but only when the chain has at least 7
    /// entries. The sprite is set on the prefab before Instantiate, so the new marker carries that
    /// sprite.
    /// </summary>
    public void SBallGen(SBall sball)
    {
        if (balldir.GetComponent<BallDirector>().ball.Count >= 7)
        {
            switch (sball)
            {
                case BallGenerator.SBall.BOMB:
                    sball_prefab.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("bomb");
                    break;
                case BallGenerator.SBall.SNAIL:
                    sball_prefab.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("snail");
                    break;
                case BallGenerator.SBall.LIGNTNING:
                    sball_prefab.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("lightning");
                    break;
                case BallGenerator.SBall.TARGETING:
                    sball_prefab.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("targeting");
                    break;
                case BallGenerator.SBall.AUTO:
                    sball_prefab.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("auto");
                    break;

            }

            // Integer Random.Range excludes the upper bound, so with 10 entries the pick is 1 to
            // 6. It then steps toward the head past balls that are already special or being shot,
            // and attaches nothing if it reaches the head.
            int index = Random.Range(1, balldir.GetComponent<BallDirector>().ball.Count - 3);
            while (balldir.GetComponent<BallDirector>().ball[index].GetComponent<BallController>().is_sball ||
                balldir.GetComponent<BallDirector>().ball[index].GetComponent<BallController>().is_shooting_ball)
            {
                index--;
            }
            if (index > 0)
            {
                GameObject sb = Instantiate(sball_prefab);
                sb.transform.parent = balldir.GetComponent<BallDirector>().ball[index].transform;
                sb.transform.localPosition = new Vector3(0.6f, 0, 0);
                sb.transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);
                balldir.GetComponent<BallDirector>().ball[index].GetComponent<BallController>().is_sball = true;
                balldir.GetComponent<BallDirector>().ball[index].GetComponent<BallController>().sball = sball;
            }
        }
    }

    /// <summary>
    /// Creates init_ball_count + 1 balls, because the loop is inclusive. The first is the head
    /// prefab and gets no colour material. All are placed at waypoints[0] in STANDBY with
    /// is_init_ball set, then BallDirector starts them.
    /// </summary>
    public void InitBallCreate()
    {
        for (int i = 0; i <= init_ball_count; i++)
        {
            GameObject ball;

            int random = Random.Range(0, kinds_of_ball);
            if (i == 0)
            {
                ball = Instantiate(ball_head_prefab);
            }
            else
            {
                ball = Instantiate(ball_prefab);
                ball.transform.Find("Ball").GetComponent<MeshRenderer>().material = ball_mat[random];
            }

            ball.transform.position = balldir.GetComponent<BallDirector>().waypoints[0];
            ball.GetComponent<BallController>().state = BallController.STATE.STANDBY;
            ball.GetComponent<BallController>().is_init_ball = true;
            balldir.GetComponent<BallDirector>().ball.Add(ball);

            add_ball_count++;

        }
        balldir.GetComponent<BallDirector>().GamestartFwd();
    }

    /// <summary>
    /// Returns the created ball, or null when the request is not served, such as a Story "Ball"
    /// request once the tail has been added.
    /// </summary>
    public GameObject BallAdd(string requestor)
    {
        GameObject ball;

        int random = Random.Range(0, kinds_of_ball);
        if (TitleDirector.game_mode == "Story")
        {
            if (requestor == "Ball" && add_ball_count < add_ball_limit)
            {
                // Rerolls until the colour differs from the previous ball, which needs
                // kinds_of_ball of at least 2 to end.
                if (different_color_ball)
                {
                    while (pre_create_ball_color == random)
                    {
                        random = Random.Range(0, kinds_of_ball);
                    }
                }

                ball = Instantiate(ball_prefab);
                ball.transform.Find("Ball").GetComponent<MeshRenderer>().material = ball_mat[random];
                pre_create_ball_color = random;

                ball.transform.position = balldir.GetComponent<BallDirector>().waypoints[0];
                ball.GetComponent<BallController>().state = BallController.STATE.STANDBY;
                balldir.GetComponent<BallDirector>().ball.Add(ball);
                add_ball_count++;

                // Cast to float before dividing so the progress bar fills in fractions. For
                // example, 50 of 100 gives 0.5.
                float current_process = (float)add_ball_count / add_ball_limit;
                pb.GetComponent<Image>().fillAmount = current_process;

                return ball;
            }
            else if (requestor == "Ball" && add_ball_count == add_ball_limit)
            {
                ball = Instantiate(ball_tail_prefab);
                ball.tag = "Ball_Tail";

                ball.transform.position = balldir.GetComponent<BallDirector>().waypoints[0];
                ball.GetComponent<BallController>().state = BallController.STATE.STANDBY;
                balldir.GetComponent<BallDirector>().ball.Add(ball);
                add_ball_count++;

                return ball;
            }
            else if (requestor == "Player")
            {
                ball = Instantiate(ball_prefab);
                {
                    // When the tail is last and at most five entries remain, the shot ball copies
                    // the colour of ball[1], the first ball behind the head. Material names carry
                    // the " (Instance)" suffix that Unity adds to instanced materials. A name that
                    // matches none of the cases keeps the random roll.
                    if (balldir.GetComponent<BallDirector>().ball[balldir.GetComponent<BallDirector>().ball.Count - 1].tag == "Ball_Tail"
                        && balldir.GetComponent<BallDirector>().ball.Count <= 5)
                    {
                        switch (balldir.GetComponent<BallDirector>().ball[1].transform.Find("Ball").GetComponent<MeshRenderer>().material.name)
                        {
                            case "ball_R (Instance)":
                                random = 0;
                                break;
                            case "ball_G (Instance)":
                                random = 1;
                                break;
                            case "ball_B (Instance)":
                                random = 2;
                                break;
                            case "ball_P (Instance)":
                                random = 3;
                                break;
                            default:
                                break;
                        }
                    }
                }
                ball.transform.Find("Ball").GetComponent<MeshRenderer>().material = ball_mat[random];

                // Attached to the player at a fixed local offset and scale, in the LOADGUN state.
                ball.transform.parent = player.transform;
                ball.transform.localPosition = new Vector3(0.016f, -0.6f, 1f);
                ball.transform.localRotation = Quaternion.Euler(0, 0, 0);
                ball.transform.localScale = new Vector3(0.79f, 0.79f, 0.95f);
                ball.GetComponent<BallController>().state = BallController.STATE.LOADGUN;

                return ball;
            }
        }
        else if (TitleDirector.game_mode == "Challenge")
        {
            // Challenge mode has no limit, tail or progress bar, and its shot balls always take a
            // random colour.
            if (requestor =="Ball")
            {
                if (different_color_ball)
                {
                    while (pre_create_ball_color == random)
                    {
                        random = Random.Range(0, kinds_of_ball);
                    }
                }

                ball = Instantiate(ball_prefab);
                ball.transform.Find("Ball").GetComponent<MeshRenderer>().material = ball_mat[random];
                pre_create_ball_color = random;

                ball.transform.position = balldir.GetComponent<BallDirector>().waypoints[0];
                ball.GetComponent<BallController>().state = BallController.STATE.STANDBY;
                balldir.GetComponent<BallDirector>().ball.Add(ball);
                add_ball_count++;

                return ball;
            }
            else if (requestor == "Player")
            {
                ball = Instantiate(ball_prefab);
                ball.transform.Find("Ball").GetComponent<MeshRenderer>().material = ball_mat[random];

                ball.transform.parent = player.transform;
                ball.transform.localPosition = new Vector3(0.016f, -0.6f, 1f);
                ball.transform.localRotation = Quaternion.Euler(0, 0, 0);
                ball.transform.localScale = new Vector3(0.79f, 0.79f, 0.95f);
                ball.GetComponent<BallController>().state = BallController.STATE.LOADGUN;

                return ball;
            }
        }
        return null;
    }
}
