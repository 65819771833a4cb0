/*
 * Holds the ordered chain of balls on the path and runs the insert, match, destroy and rewind
 * cycle for it. Index 0 is the head object, higher indices sit further back toward waypoints[0],
 * and in Story mode the last entry can be tagged Ball_Tail. InsertBall, DestroyBall and the
 * special-ball handlers each change the list, then start a named coroutine. That coroutine copies
 * every list position into BallController.index and yields briefly before the next check, so the
 * chain goes insert, CompareBall, DestroyBall, RewindCheck. The time scale nor_tc and the sball
 * flags are shared with BallGenerator, which reads them to decide what to spawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BallDirector : MonoBehaviour
{
    public GameObject gamedir;
    public GameObject ballgen;
    public GameObject effectdir;
    public GameObject soundpool;
    public List<Vector3> waypoints = new List<Vector3>();
    /// <summary>
    /// Chain in path order. The head is at 0, and a ball added at the end is the newest one,
    /// furthest back.
    /// </summary>
    public List<GameObject> ball = new List<GameObject>();

    public float ball_speed = 140f;
    public float ball_size = 0.95f;
    /// <summary>
    /// Time scale given to ball tweens. The snail effect lowers it to 0.7, and Update restores 1
    /// when the effect expires.
    /// </summary>
    public float nor_tc = 1;
    /// <summary>
    /// Count of consecutive successful matches. It is incremented on each match and reset to 0 by
    /// any failed check, so it multiplies the score in DestroyBall.
    /// </summary>
    public int combo;
    /// <summary>
    /// Set by CompareBall and SBallCheck, and read by DestroyBall and RewindCheck to find the
    /// removed run and the gap it leaves.
    /// </summary>
    public int destroy_index;
    public int destroy_count;
    public int combo_index;
    /// <summary>
    /// Slot of the most recently inserted ball, read by IndexUpdate_Insert.
    /// </summary>
    public int index;
    public float rwd_tc;

    /// <summary>
    /// Seconds since each timed effect started. SBallCheck resets them to 0 when the effect is
    /// triggered.
    /// </summary>
    float sball_snail_d_time;
    float sball_lightning_d_time;
    float sball_auto_d_time;
    /// <summary>
    /// A plain flag means the effect is running. An _exist flag means a special ball of that kind
    /// is on the chain: BallGenerator sets it, and SBallCheck clears it when that ball is
    /// destroyed.
    /// </summary>
    public bool sball_snail;
    public bool sball_lightning;
    public bool sball_targeting;
    public bool sball_auto;
    public bool sball_bomb;
    public bool sball_snail_exist;
    public bool sball_lightning_exist;
    public bool sball_targeting_exist;
    public bool sball_auto_exist;
    public bool sball_bomb_exist;

    /// <summary>
    /// Effect durations in seconds. Targeting has no duration and stays on until other code clears
    /// it.
    /// </summary>
    float sball_snail_time = 10f;
    float sball_lightning_time = 15f;
    float sball_auto_time = 10f;

    void Start()
    {
        gamedir = GameObject.Find("GameDirector");
        ballgen = GameObject.Find("BallGenerator");
        effectdir = GameObject.Find("Effect");
        soundpool = GameObject.Find("SoundPool");
        // Computed once at start, so with nor_tc 1 this is 5, and later snail changes to nor_tc do
        // not affect it.
        rwd_tc = nor_tc * 5f;
    }

    void Update()
    {
        // Stage clear check in Story mode. Once the tail is the last entry, the loop scans from
        // just ahead of it toward the head and stops at the first regular ball inside the visible
        // box (|x| ≤ 11.175, |y| ≤ 6). Only if the scan reaches i == 0 without stopping is the
        // game set to CLEAR.
        if (TitleDirector.game_mode == "Story")
        {
            if (gamedir.GetComponent<GameDirector>().game == GameDirector.GAME.PLAY)
            {
                if (ball[ball.Count - 1].CompareTag("Ball_Tail"))
                {
                    for (int i = ball.Count - 2; i >= 0; i--)
                    {
                        if (ball[i].CompareTag("Ball"))
                        {
                            if (ball[i].transform.position.x >= -11.175f && ball[i].transform.position.x <= 11.175f &&
                ball[i].transform.position.y >= -6f && ball[i].transform.position.y <= 6f)
                            {
                                break;
                            }
                        }
                        if (i == 0)
                        {
                            gamedir.GetComponent<GameDirector>().game = GameDirector.GAME.CLEAR;
                        }
                    }
                }
            }
        }

        // Each timer runs only while its effect is active. Crossing the duration turns the effect
        // off, and for the snail it also restores normal speed.
        if (sball_snail)
        {
            sball_snail_d_time += Time.deltaTime;
            if (sball_snail_d_time >= sball_snail_time)
            {
                sball_snail = false;
                nor_tc = 1f;
            }
        }
        if (sball_lightning)
        {
            sball_lightning_d_time += Time.deltaTime;
            if (sball_lightning_d_time >= sball_lightning_time)
            {
                sball_lightning = false;
            }
        }
        if (sball_auto)
        {
            sball_auto_d_time += Time.deltaTime;
            if (sball_auto_d_time >= sball_auto_time)
            {
                sball_auto = false;
            }
        }
    }

    /// <summary>
    /// Puts insertball into the chain beside ball[index]: behind it at index + 1 when is_fwd is
    /// false, or ahead of it at index when true. First, the touching run of balls in front of the
    /// new slot is pushed forward one slot to make room. Then the new ball's tween time is taken as
    /// ball[index]'s elapsed fraction shifted by one ball_size of path. For example, with elapsed
    /// 0.5, ball_size 0.95, path length 95 and duration 100, the time is 100 × 0.49 = 49 behind or
    /// 51 in front.
    /// </summary>
    public void InsertBall(GameObject insertball, int index, bool is_fwd)
    {
        float e_per = 0f;
        float adj_per = 0f;
        float set_per = 0f;

        if (is_fwd == false)
        {
            List<int> indexlist = new List<int>();

            // Starts at index itself because ball[index] is in front of the new slot. Each ball is
            // compared with the one behind it, so ball[index + 1] must exist. The scan stops at
            // the first gap of 2 units or more, so only balls that touch get moved.
            for (int i = index; i >= 0; i--)
            {
                float distance = (ball[i].transform.position - ball[i + 1].transform.position).magnitude;
                if (distance < 2f)
                {
                    indexlist.Add(i);
                }
                else
                {
                    break;
                }
            }

            // indexlist was filled from higher to lower index, so iterating it backwards shifts
            // the frontmost ball first.
            for (int i = indexlist.Count - 1; i >= 0; i--)
            {
                ball[indexlist[i]].GetComponent<BallController>().BallShift("FORWARD", 1);
            }

            e_per = ball[index].GetComponent<BallController>().t.ElapsedDirectionalPercentage();
            adj_per = ball_size / ball[index].GetComponent<BallController>().t.PathLength();
            // The elapsed fraction minus one ball's share of the path, converted into tween time,
            // places the new ball directly behind ball[index].
            set_per = ball[index].GetComponent<BallController>().t.Duration(true) * (e_per - adj_per);

            insertball.GetComponent<BallController>().Insert(set_per, index + 1);
            insertball.GetComponent<BallController>().state = BallController.STATE.STOP;
            ball.Insert(index + 1, insertball);

            // Records the new ball's slot so that IndexUpdate_Insert checks for a match at the
            // right place.
            this.index = index + 1;
        }
        else if (is_fwd == true)
        {
            List<int> indexlist = new List<int>();

            // Starts one ahead of index because here ball[index] stays put, and the new ball takes
            // its slot in front of it.
            for (int i = index - 1; i >= 0; i--)
            {
                float distance = (ball[i].transform.position - ball[i + 1].transform.position).magnitude;
                if (distance < 2f)
                {
                    indexlist.Add(i);
                }
                else
                {
                    break;
                }
            }

            for (int i = indexlist.Count - 1; i >= 0; i--)
            {
                ball[indexlist[i]].GetComponent<BallController>().BallShift("FORWARD", 1);
            }

            e_per = ball[index].GetComponent<BallController>().t.ElapsedDirectionalPercentage();
            adj_per = ball_size / ball[index].GetComponent<BallController>().t.PathLength();
            // Adding one ball's share places the new ball just ahead of ball[index].
            set_per = ball[index].GetComponent<BallController>().t.Duration(true) * (e_per + adj_per);

            insertball.GetComponent<BallController>().Insert(set_per, index);
            insertball.GetComponent<BallController>().state = BallController.STATE.STOP;
            ball.Insert(index, insertball);

            this.index = index;
        }

        soundpool.GetComponent<SoundPoolController>().PlaySound_BallInserting();
        StartCoroutine("IndexUpdate_Insert");
    }


    /// <summary>
    /// Counts same-material neighbours on both sides of ball[index] by comparing material names. It
    /// reports a match when at least two are found, meaning a run of three or more. For example, at
    /// index 5 with balls 3, 4 and 6 matching, front is 2 and back is 1, giving destroy_index 3 and
    /// destroy_count 4.
    /// </summary>
    public bool CompareBall(int index)
    {
        int front_count = 0;
        int back_count = 0;

        // Scans toward the head, but the loop stops once i reaches 0, so the head entry is never
        // compared.
        if (index > 1)
        {
            int i = index - 1;
            while (ball[index].transform.Find("Ball").GetComponent<MeshRenderer>().material.name
                == ball[i].transform.Find("Ball").GetComponent<MeshRenderer>().material.name)
            {
                front_count++;
                i--;
                if (i == 0)
                {
                    break;
                }
            }
        }

        // Scans toward the tail over Ball-tagged entries only. It stops at the tail or at a ball
        // outside the ±11 by ±6 box, so balls still off screen are not counted after the first
        // neighbour.
        int j = index + 1;
        if (ball[j].CompareTag("Ball"))
        {
            while (ball[index].transform.Find("Ball").GetComponent<MeshRenderer>().material.name
                == ball[j].transform.Find("Ball").GetComponent<MeshRenderer>().material.name)
            {
                if (ball[j].CompareTag("Ball"))
                {
                    back_count++;
                }
                j++;
                if (!ball[j].CompareTag("Ball"))
                {
                    break;
                }

                if (ball[j].transform.position.x <= -11f || ball[j].transform.position.x >= 11f 
                    || ball[j].transform.position.y <= -6f || ball[j].transform.position.y >= 6f)
                {
                break;
                }
            }
        }

        if (front_count + back_count >= 2)
        {
            destroy_index = index - front_count;
            destroy_count = front_count + back_count + 1;
            return true;
        }

        return false;
    }

    /// <summary>
    /// First fires any special balls inside the run. A bomb sets sball_bomb, which skips the normal
    /// removal below, because SBallCheck's bomb branch removes balls itself. The flag is reset at
    /// the end either way.
    /// </summary>
    public void DestroyBall(int index, int count)
    {
        for (int i = index; i < index + count; i++)
        {
            if (ball[i].GetComponent<BallController>().is_sball == true)
            {
                if (ball[i].GetComponent<BallController>().sball == BallGenerator.SBall.BOMB)
                {
                    sball_bomb = true;
                    SBallCheck(ball[i].transform.position, BallGenerator.SBall.BOMB);
                }
                else
                {
                    SBallCheck(ball[i].transform.position, ball[i].GetComponent<BallController>().sball);
                }
            }
        }

        if (sball_bomb == false)
        {
            for (int i = index; i < index + count; i++)
            {
                ball[i].GetComponent<BallController>().state = BallController.STATE.DESTROY;
            }
            soundpool.GetComponent<SoundPoolController>().PlaySound_NBallDestroy();
            // After removal, the ball that followed the run sits at index, which is why the score
            // popup is placed at ball[index]. The score is combo × 100 × count, so combo 2 with 3
            // balls gives 600.
            ball.RemoveRange(index, count);

            StartCoroutine("IndexUpdate_Destroy");
            gamedir.GetComponent<GameDirector>().AddPoint(combo * 100 * count);
            effectdir.GetComponent<ScoreController>().ComboPoint(ball[index].transform.position, combo, combo * 100 * count);
        }
        sball_bomb = false;
    }

    /// <summary>
    /// After a removal, ball[destroy_index - 1] is the ball just ahead of the gap and
    /// ball[destroy_index] the one just behind it. When both are regular balls of the same
    /// material, everything ahead of the gap is set to REWIND so the front part moves back, led by
    /// the marked rewind head. Otherwise the front part is stopped. This requires destroy_index to
    /// be at least 1.
    /// </summary>
    public void RewindCheck()
    {
        if (ball[destroy_index - 1].CompareTag("Ball") && ball[destroy_index].CompareTag("Ball"))
        {
            if (ball[destroy_index - 1].transform.Find("Ball").GetComponent<MeshRenderer>().material.name
                == ball[destroy_index].transform.Find("Ball").GetComponent<MeshRenderer>().material.name)
            {
                ball[destroy_index - 1].GetComponent<BallController>().is_rwd_head = true;

                for (int i = destroy_index - 1; i >= 0; i--)
                {
                    ball[i].GetComponent<BallController>().state = BallController.STATE.REWIND;
                }
            }
            else
            {
                for (int i = destroy_index - 1; i >= 0; i--)
                {
                    ball[i].GetComponent<BallController>().state = BallController.STATE.STOP;
                }
            }

            StartCoroutine("IndexUpdate_RewindCheck");

        }
    }

    /// <summary>
    /// Stores the index in a field because the coroutine is started by name and receives no
    /// argument.
    /// </summary>
    public void ComboCheck(int index)
    {
        combo_index = index;

        StartCoroutine("ComBoCheck");
    }

    public void GamestartFwd()
    {
        StartCoroutine("GameStartFwd");
    }

    public void GamestartFwd_F()
    {
        // Covers the init_ball_count + 1 balls made by InitBallCreate, clearing their start flag
        // and setting them to normal speed before play begins.
        for (int i = ballgen.GetComponent<BallGenerator>().init_ball_count; i >= 0; i--)
        {
            ball[i].GetComponent<BallController>().is_init_ball = false;
            ball[i].GetComponent<BallController>().t.timeScale = nor_tc;
            ball[i].GetComponent<BallController>().t.PlayForward();
        }
        gamedir.GetComponent<GameDirector>().game = GameDirector.GAME.PLAY;
    }

    public void GameoverFwd()
    {
        // Sends every ball except the head forward at six times normal speed with the GAMEOVER
        // state.
        for (int i = 1; i < ball.Count; i++)
        {
            ball[i].GetComponent<BallController>().state = BallController.STATE.GAMEOVER;
            ball[i].GetComponent<BallController>().t.PlayForward();
            ball[i].GetComponent<BallController>().t.timeScale = nor_tc * 6;
        }

        for (int i = ball.Count - 1; i <= 1; i--)
        {
            ball.RemoveAt(i);
        }
    }

    /// <summary>
    /// After a short delay, plays the initial balls forward at six times normal speed so the chain
    /// enters quickly.
    /// </summary>
    IEnumerator GameStartFwd()
    {
        yield return new WaitForSeconds(0.01f);

        for (int i = ballgen.GetComponent<BallGenerator>().init_ball_count; i >= 0; i--)
        {
            ball[i].GetComponent<BallController>().t.timeScale = nor_tc * 6;
            ball[i].GetComponent<BallController>().t.PlayForward();
        }
    }

    /// <summary>
    /// The list positions are copied into BallController.index before the check, so each ball knows
    /// its new slot after the insert shifted the list.
    /// </summary>
    IEnumerator IndexUpdate_Insert()
    {
        for (int i = 0; i < ball.Count; i++)
        {
            ball[i].GetComponent<BallController>().index = i;
        }

        yield return new WaitForSeconds(0.001f);
        // A match adds to combo and destroys the run, which leads on to RewindCheck. No match
        // resets combo, so the first match from a shot scores at combo 1.
        if (CompareBall(index))
        {
            combo++;
            DestroyBall(destroy_index, destroy_count);
        }
        else
        {
            combo = 0;
        }
    }

    /// <summary>
    /// Same check as after an insert, but made at combo_index, so a match there continues the
    /// current combo instead of starting one.
    /// </summary>
    IEnumerator ComBoCheck()
    {
        for (int i = 0; i < ball.Count; i++)
        {
            ball[i].GetComponent<BallController>().index = i;
        }

        yield return new WaitForSeconds(0.001f);
        if (CompareBall(combo_index))
        {
            combo++;
            DestroyBall(destroy_index, destroy_count);
        }
        else
        {
            combo = 0;
        }
    }

    IEnumerator IndexUpdate_Destroy()
    {
        for (int i = 0; i < ball.Count; i++)
        {
            ball[i].GetComponent<BallController>().index = i;
        }

        yield return new WaitForSeconds(0.001f);
        // Runs after renumbering so that destroy_index and the neighbours it reads match the
        // shortened list.
        RewindCheck();
    }

    IEnumerator IndexUpdate_RewindCheck()
    {
        for (int i = 0; i < ball.Count; i++)
        {
            ball[i].GetComponent<BallController>().index = i;
        }

        yield return new WaitForSeconds(0.001f);
    }

    /// <summary>
    /// Applies the effect of a destroyed special ball. Bomb acts at once, and the other kinds set
    /// flags and timers that Update and other components read.
    /// </summary>
    public void SBallCheck(Vector3 position, BallGenerator.SBall sball)
    {
        switch (sball)
        {
            case BallGenerator.SBall.BOMB:
                List<int> targetindex = new List<int>();

                // Targets every non-tail entry from index 1 that is within 4 units of the blast
                // and inside the ±10 by ±6 box.
                for (int i = 1; i < ball.Count; i++)
                {
                    float distance = (position - ball[i].transform.position).magnitude;
                    if (distance <= 4f)
                    {
                        if (!ball[i].CompareTag("Ball_Tail"))
                        {
                            if (ball[i].transform.position.x > -10f && ball[i].transform.position.x < 10f &&
                                ball[i].transform.position.y > -6f && ball[i].transform.position.y < 6f)
                            {
                                targetindex.Add(i);
                            }
                        }
                    }
                }

                if (targetindex.Count == 0)
                {
                    break;
                }

                // Stops every ball from the rearmost target to the head before the targets are
                // marked and removed.
                for (int i = targetindex[targetindex.Count - 1]; i >= 0; i--)
                {
                    ball[i].GetComponent<BallController>().state = BallController.STATE.STOP;
                }

                for (int i = targetindex.Count - 1; i >= 0; i--)
                {
                    ball[targetindex[i]].GetComponent<BallController>().state = BallController.STATE.DESTROY;
                }

                // Removal goes from the highest index down so the remaining stored indices stay
                // valid.
                for (int i = targetindex.Count - 1; i >= 0; i--)
                {
                    ball.RemoveAt(targetindex[i]);
                }
                // Equals the lowest target when the targets are contiguous. For example, targets
                // 4, 5 and 6 give 6 − 3 + 1 = 4, the slot RewindCheck inspects.
                destroy_index = targetindex[targetindex.Count - 1] - targetindex.Count + 1;
                ball[0].GetComponent<BallController>().state = BallController.STATE.STOP;
                ball[0].GetComponent<BallController>().t.Pause();

                soundpool.GetComponent<SoundPoolController>().PlaySound_BBallDestroy();
                StartCoroutine("IndexUpdate_Destroy");
                // A flat 1000 plus 100 per ball, so three balls score 1300, with no combo factor.
                gamedir.GetComponent<GameDirector>().AddPoint(1000 + (100 * targetindex.Count));

                effectdir.GetComponent<ParticleController>().Explosion_Bomb(position);
                effectdir.GetComponent<ScoreController>().BombPoint(position);

                sball_bomb_exist = false;
                break;
            case BallGenerator.SBall.SNAIL:
                // Slows the chain to 0.7 for sball_snail_time seconds, after which Update restores
                // 1.
                nor_tc = 0.7f;
                sball_snail_exist = false;
                sball_snail = true;
                sball_snail_d_time = 0;

                break;
            case BallGenerator.SBall.LIGNTNING:
                sball_lightning_exist = false;
                sball_lightning = true;
                sball_lightning_d_time = 0;
                break;
            case BallGenerator.SBall.TARGETING:
                sball_targeting_exist = false;
                sball_targeting = true;
                break;
            case BallGenerator.SBall.AUTO:
                sball_auto_exist = false;
                sball_auto = true;
                sball_auto_d_time = 0;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Removes every on-screen, non-tail ball whose material name equals name, using the same stop,
    /// mark and remove steps as the bomb. It scores 100 per ball with no combo, and does nothing
    /// when none match.
    /// </summary>
    public void DestroyBallTargeting(string name)
    {
        List<int> targetindex = new List<int>();
        for (int i = 1; i < ball.Count; i++)
        {
            if (!ball[i].CompareTag("Ball_Tail"))
            {
                if (ball[i].transform.Find("Ball").GetComponent<MeshRenderer>().material.name == name)
                {
                    if (ball[i].transform.position.x > -10f && ball[i].transform.position.x < 10f &&
                    ball[i].transform.position.y > -6f && ball[i].transform.position.y < 6f)
                    {
                        targetindex.Add(i);
                    }
                }
            }
        }

        if (targetindex.Count == 0)
        {
            return;
        }

        for (int i = targetindex[targetindex.Count - 1]; i >= 0; i--)
        {
            ball[i].GetComponent<BallController>().state = BallController.STATE.STOP;
        }

        // Each target is marked and removed in one pass from the back, so earlier indices still
        // point at the right balls.
        for (int i = targetindex.Count - 1; i >= 0; i--)
        {
            ball[targetindex[i]].GetComponent<BallController>().state = BallController.STATE.DESTROY;
            ball.RemoveAt(targetindex[i]);
        }
        destroy_index = targetindex[targetindex.Count - 1] - targetindex.Count + 1;

        soundpool.GetComponent<SoundPoolController>().PlaySound_BBallDestroy();
        StartCoroutine("IndexUpdate_Destroy");
        gamedir.GetComponent<GameDirector>().AddPoint(100 * targetindex.Count);
    }
}
