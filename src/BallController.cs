/*
 * Moves one ball of a chain along a DOTween path built from the BallDirector's waypoints, and runs
 * that ball's state machine. Start builds the path tween: initially laid balls are spread along
 * the path by their index, and later launched balls jump to waypoint 14. Each frame, Update plays,
 * pauses or reverses the tween by state and by distance to the neighbouring ball, while trigger
 * callbacks switch states on contact. BallDirector, BallGenerator and GameDirector are found by
 * name and shared by every ball. A shot ball freezes Time.timeScale on impact, and Insert resumes
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BallController : MonoBehaviour {

    public enum STATE {
        NONE = -1,
        STANDBY,
        FORWARD,
        REWIND,
        LOADGUN,
        SHOOT,
        STOP,
        DESTROY,
        REACTION,
        GAMEOVER,
        NUM
    };

    /// <summary>
    /// Scene objects are looked up by name in Start, so Update and the trigger handlers must not
    /// run before Start has filled them.
    /// </summary>
    private GameObject balldir;
    private GameObject ballgen;
    private GameObject gamedir;
    private GameObject effectdir;
    private GameObject soundpool;

    /// <summary>
    /// Path tween that moves this ball; every play, pause, reverse and jump of the ball goes
    /// through it.
    /// </summary>
    public Tween t;
    public PathType pathType = PathType.CatmullRom;

    public float speed;
    public STATE state;

    /// <summary>
    /// Position of this ball in the BallDirector's ball list; neighbours are reached as index - 1
    /// (ahead) and index + 1 (behind).
    /// </summary>
    public int index;
    /// <summary>
    /// True for balls laid at the start of the round, false for balls launched later; Start and the
    /// Start_Point trigger treat the two differently.
    /// </summary>
    public bool is_init_ball;
    public bool is_shooting_ball;

    /// <summary>
    /// Set on impact in the SHOOT state, then passed to BallDirector.InsertBall together with
    /// is_crash_fwd.
    /// </summary>
    public int crash_ball_index;
    public bool is_crash_fwd;
    public bool is_crashed;
    /// <summary>
    /// When set, the first contact with the following ball while rewinding triggers one ComboCheck,
    /// after which the flag is cleared.
    /// </summary>
    public bool is_rwd_head;
    public bool is_sball;

    public BallGenerator.SBall sball;

    public List<Vector3> waypoints = new List<Vector3>();

    // Use this for initialization
    void Start () {
        ballgen = GameObject.Find ("BallGenerator");
        balldir = GameObject.Find("BallDirector");
        gamedir = GameObject.Find("GameDirector");
        effectdir = GameObject.Find("Effect");
        soundpool = GameObject.Find("SoundPool");

        switch (state) {
            case STATE.STANDBY: //最初に並べた時点ではまだ切り替わっていない

                // Balls launched during play skip the spacing logic and start at waypoint 14.
                if (!is_init_ball) { //途中打ち出しボール
                    waypoints = balldir.GetComponent<BallDirector>().waypoints;
                    index = balldir.GetComponent<BallDirector>().ball.IndexOf(gameObject);
                    speed = balldir.GetComponent<BallDirector>().ball_speed;
                    t = transform.DOPath (waypoints.ToArray (), speed, pathType)
                        .SetOptions (false)
                        .SetLookAt(0.001f)
                        .SetEase (Ease.Linear)
                        .SetLoops(1)
                        .OnComplete(MyCallback);
                    // Jumps straight to waypoint 14 instead of travelling the whole path from its
                    // start.
                    t.GotoWaypoint(14);
                    break;
                } else { //初期配置ボール
                    waypoints = balldir.GetComponent<BallDirector>().waypoints;
                    index = balldir.GetComponent<BallDirector>().ball.IndexOf(gameObject);
                    speed = balldir.GetComponent<BallDirector>().ball_speed;
                    t = transform.DOPath (waypoints.ToArray (), speed, pathType)
                        .SetOptions (false)
                        .SetLookAt(0.001f)
                        .SetEase (Ease.Linear)
                        .SetLoops(1)
                        .OnComplete(MyCallback);
               
                    // Read right after the tween is built, so the offsets below are added to the
                    // tween's current progress.
                    float time = t.ElapsedDirectionalPercentage();
                    if (TitleDirector.game_mode == "Story") {
                        switch (gamedir.GetComponent<GameDirector> ().lv) {
                            case 1:
                            case 13: {
                                    // Balls with lower indices start further ahead: each step of
                                    // init_ball_count - index adds 0.01134 of the duration. With
                                    // 30 initial balls, index 10 goes to (time + 20 * 0.01134) =
                                    // time + 0.2268 of the duration.
                                    float goto_time = t.Duration(true) * (time + 0.01134f * (ballgen.GetComponent<BallGenerator>().init_ball_count - index));
                                    t.Goto(goto_time);
                                    break;
                                }

                            case 2:
                            case 9:
                            case 14:
                            case 21: {
                                    float goto_time = t.Duration(true) * (time + 0.01034f * (ballgen.GetComponent<BallGenerator>().init_ball_count - index));
                                    t.Goto(goto_time);
                                    break;
                                }

                            case 5:
                            case 17: {
                                    float goto_time = t.Duration(true) * (time + 0.01160f * (ballgen.GetComponent<BallGenerator>().init_ball_count - index));
                                    t.Goto(goto_time);
                                    break;
                                }

                            case 11:
                            case 23: {
                                    float goto_time = t.Duration(true) * (time + 0.00900f * (ballgen.GetComponent<BallGenerator>().init_ball_count - index));
                                    t.Goto(goto_time);
                                    break;
                                }

                            case 10:
                            case 12:
                            case 22:
                            case 24: {
                                    float goto_time = t.Duration(true) * (time + 0.00800f * (ballgen.GetComponent<BallGenerator>().init_ball_count - index));
                                    t.Goto(goto_time);
                                    break;
                                }

                            case 3:
                            case 4:
                            case 6:
                            case 7:
                            case 8:
                            case 15:
                            case 16:
                            case 18:
                            case 19:
                            case 20: {
                                    // Story levels not matched by any case get no offset, so all
                                    // their balls stay at the same point of the path.
                                    float goto_time = t.Duration(true) * (time + 0.00950f * (ballgen.GetComponent<BallGenerator>().init_ball_count - index));
                                    t.Goto(goto_time);
                                    break;
                                }
                        }

                    } else if(TitleDirector.game_mode == "Challenge") {
                            // Challenge mode uses one spacing step for every level.
                            float goto_time = t.Duration(true) * (time + 0.010105f * (ballgen.GetComponent<BallGenerator> ().init_ball_count - index));
                            t.Goto(goto_time);
                    }
                    break;
                }



            // A ball created directly in LOADGUN is marked as a shooting ball; no tween is built
            // for it here.
            case STATE.LOADGUN:
                is_shooting_ball = true;
                break;
        }
	}
	
	// Update is called once per frame
	void Update () {

        // Nothing moves unless the game is in PLAY, so paused or finished games leave every tween
        // as it is.
        if(gamedir.GetComponent<GameDirector>().game == GameDirector.GAME.PLAY) {
            switch (state) {
                case STATE.STANDBY:
                    
                    // The head ball has nothing ahead of it, so it always advances at the normal
                    // speed.
                    if (gameObject.CompareTag ("Ball_Head")) {
                        t.timeScale = balldir.GetComponent<BallDirector> ().nor_tc;
                        t.PlayForward ();
                    }

                    // The else below pairs with this condition, so the head, and any ball whose
                    // predecessor has already left STANDBY, simply plays forward.
                    if((gameObject.CompareTag ("Ball") || gameObject.CompareTag ("Ball_Tail"))
                        && balldir.GetComponent<BallDirector> ().ball [index - 1].GetComponent<BallController> ().state == STATE.STANDBY) {
                        //最初に並べた時のみ
                        if (!is_init_ball) {
                            t.timeScale = balldir.GetComponent<BallDirector> ().nor_tc;
                            Vector3 dist = balldir.GetComponent<BallDirector> ().ball [index - 1].transform.position - transform.position;
                            float m = dist.magnitude;

                            // Keeps a gap: a ball at least 0.94 units from the ball ahead moves on
                            // and a closer one waits, so the chain does not overlap.
                            if (m >= 0.94f) {
                                t.PlayForward ();
                            } else if (m < 0.94f) {
                                t.Pause ();
                            }

                        }

                    } else {
                        t.timeScale = balldir.GetComponent<BallDirector> ().nor_tc;
                        t.PlayForward ();

                    }

                    break;

                case STATE.FORWARD:
                    
                    if (gameObject.CompareTag ("Ball_Head")) {
                        t.timeScale = balldir.GetComponent<BallDirector> ().nor_tc;
                        t.PlayForward ();
                    }

                    // Same gap rule as in STANDBY, but applied to every non-head ball, because the
                    // forward chain must stay spaced.
                    if((gameObject.CompareTag ("Ball") || gameObject.CompareTag ("Ball_Tail"))
                        && balldir.GetComponent<BallDirector> ().ball [index - 1].GetComponent<BallController> ().state == STATE.FORWARD) {
                        t.timeScale = balldir.GetComponent<BallDirector> ().nor_tc;
                        Vector3 dist = balldir.GetComponent<BallDirector> ().ball [index - 1].transform.position - transform.position;
                        float m = dist.magnitude;

                        if (m >= 0.94f) {
                            t.PlayForward ();
                        } else if (m < 0.94f) {
                            t.Pause ();
                        }

                    } else {
                        t.timeScale = balldir.GetComponent<BallDirector> ().nor_tc;
                        t.PlayForward ();
                    }

                    break;

                // Rewinding pulls the ball back toward the ball behind it (index + 1) at the
                // rewind time scale.
                case STATE.REWIND:
                    t.timeScale = balldir.GetComponent<BallDirector> ().rwd_tc;
                    Vector3 dist1 = balldir.GetComponent<BallDirector> ().ball [index + 1].transform.position - transform.position;
                    float m1 = dist1.magnitude;

                    // The rewind stops once the gap to the following ball drops below 0.95, which
                    // is slightly larger than the forward gap.
                    if (m1 >= 0.95f) {
                        t.PlayBackwards ();
                    } else if (m1 < 0.95f) {
                        t.Pause ();
                    }

                    break;

                case STATE.STOP:
                    t.Pause ();
                    break;

                // The effect reads the material name of the child "Ball" mesh, so the explosion
                // matches the ball's colour.
                case STATE.DESTROY:
                effectdir.GetComponent<ParticleController>().Explosion(transform.position, transform.Find("Ball").GetComponent<MeshRenderer>().material.name);
                effectdir.GetComponent<ScoreController>().NormalPoint(transform.position);
                // Destroy takes effect at the end of the frame, so the counter below is still
                // incremented.
                Destroy (gameObject);
                gamedir.GetComponent<GameDirector> ().destroy_ball_count++;
                    break;

                case STATE.SHOOT:
                    // A shot ball that leaves the area |x| < 12, |y| < 10 is removed.
                    if(System.Math.Abs(transform.position.x) >= 12f || System.Math.Abs(transform.position.y) >= 10f) {
                        Destroy(gameObject);
                    }
                    break;
            }

        }
    }

    void OnTriggerEnter(Collider other) {

        switch (state) {
            case STATE.STANDBY:
                // Reaching the start marker moves a ball from STANDBY into the forward flow.
                if(other.CompareTag("Start_Point")) {
                    
                    if(!is_init_ball) {//時間差で打ち出されたボール
                        state = STATE.FORWARD;
                    } else { //初期配置ボール
                        state = STATE.FORWARD;

                        // Only the initial ball at index init_ball_count - 3 tells the director
                        // that the opening forward run has reached the start point.
                        if(index == ballgen.GetComponent<BallGenerator>().init_ball_count - 3 ) {
                            balldir.GetComponent<BallDirector>().GamestartFwd_F();
                        }
                    }

                } else if(other.CompareTag("Ball") || other.CompareTag("Ball_Head")) {

                    // Touching the ball ahead that has stopped wakes it up again, so a moving ball
                    // pushes a stopped chain forward.
                    if(other.gameObject.GetComponent<BallController>().index == index - 1) {

                        if(other.gameObject.GetComponent<BallController>().state == STATE.STOP) {
                            other.gameObject.GetComponent<BallController> ().state = STATE.FORWARD;
                        }
                    }
                }
                break;

            case STATE.FORWARD:


                if(other.CompareTag("Ball") || other.CompareTag("Ball_Head")) {

                    if(other.gameObject.GetComponent<BallController>().index == index - 1) {

                        if(other.gameObject.GetComponent<BallController>().state == STATE.STOP) {
                            other.gameObject.GetComponent<BallController> ().state = STATE.FORWARD;
                        }
                    }
                }
                break;

            case STATE.REWIND:


                // While rewinding, contact with the following ball ends the rewind: this ball
                // takes that ball's FORWARD or STOP state.
                if(other.CompareTag("Ball") || other.CompareTag("Ball_Tail")) {

                    if(other.gameObject.GetComponent<BallController>().index == index + 1) {

                        if(other.gameObject.GetComponent<BallController>().state == STATE.FORWARD) {
                        
                            state = STATE.FORWARD;

                        } else if(other.gameObject.GetComponent<BallController>().state == STATE.STOP) {
                            state = STATE.STOP;
                        }


                       
                        // The combo check runs once per rewind, only for the ball flagged as the
                        // rewind head and tagged "Ball".
                        if (is_rwd_head && gameObject.CompareTag ("Ball")) {
                            is_rwd_head = false;
                            balldir.GetComponent<BallDirector> ().ComboCheck (index);
                        }
                    }
                }

                break;

            case STATE.SHOOT:

                // A TARGETING special ball destroys itself and asks the director to remove the
                // balls by the colour of the ball it hit.
                if(other.CompareTag("Ball") && sball == BallGenerator.SBall.TARGETING) {
                    state = STATE.DESTROY;
                    balldir.GetComponent<BallDirector>().DestroyBallTargeting (other.gameObject.transform.Find ("Ball").GetComponent<MeshRenderer> ().material.name);
                } else if (other.CompareTag("Ball") && !is_crashed) {
                    is_crashed = true;

                    // Hits on balls still in STANDBY are ignored, but is_crashed is already set,
                    // so this shot will not insert on a later contact.
                    if(other.gameObject.GetComponent<BallController>().state != STATE.STANDBY) {
                        transform.DOPause ();
                        crash_ball_index = other.gameObject.GetComponent<BallController> ().index;

                        // Decides which side of the hit ball to insert on from the x positions,
                        // mirrored between the upper and lower half. Example: y = 2, shot x = 1,
                        // hit ball x = 3 gives is_crash_fwd false; the same x values at y = -2
                        // give true.
                        if (transform.position.y >= 0) {
                            if (transform.position.x < other.gameObject.transform.position.x) {
                                is_crash_fwd = false;
                            } else {
                                is_crash_fwd = true;
                            }
                        } else if(transform.position.y < 0) {
                            if (transform.position.x > other.gameObject.transform.position.x) {
                                is_crash_fwd = false;
                            } else {
                                is_crash_fwd = true;
                            }
                        }

                        Debug.Log ("Crash !! Ball Number : " + crash_ball_index + is_crash_fwd);
                        // Freezes the game during insertion; Insert sets Time.timeScale back to 1.
                        Time.timeScale = 0;
                        balldir.GetComponent<BallDirector> ().InsertBall (gameObject, crash_ball_index, is_crash_fwd);
                    }
                } else if(other.CompareTag("Stage")) {
                    effectdir.GetComponent<ParticleController>().Explosion(transform.position, transform.Find("Ball").GetComponent<MeshRenderer>().material.name);
                    soundpool.GetComponent<SoundPoolController>().PlaySound_Obstacle();
                    Destroy(gameObject);
                }
                break;
        }
    }

    /// <summary>
    /// Repeats the contact rules of OnTriggerEnter for as long as the balls overlap, so a state
    /// change made while they already touch still wakes or stops a neighbour.
    /// </summary>
    void OnTriggerStay(Collider other) {

        switch (state) {
            case STATE.STANDBY:
            case STATE.FORWARD:


                if(other.CompareTag("Ball") || other.CompareTag("Ball_Head")) {

                    if(other.gameObject.GetComponent<BallController>().index == index - 1) {

                        if(other.gameObject.GetComponent<BallController>().state == STATE.STOP) {
                            other.gameObject.GetComponent<BallController> ().state = STATE.FORWARD;
                        }
                    }
                }
                break;

            case STATE.REWIND:


                if(other.CompareTag("Ball") || other.CompareTag("Ball_Tail")) {

                    if(other.gameObject.GetComponent<BallController>().index == index + 1) {

                        if(other.gameObject.GetComponent<BallController>().state == STATE.FORWARD) {
                            state = STATE.FORWARD;

                        } else if(other.gameObject.GetComponent<BallController>().state == STATE.STOP) {
                            state = STATE.STOP;
                        }

                        if (is_rwd_head && gameObject.CompareTag ("Ball")) {
                            is_rwd_head = false;
                            balldir.GetComponent<BallDirector> ().ComboCheck (index);
                        }
                    }
                }

                break;
        }
    }



    /// <summary>
    /// Moves the ball along the path by count ball sizes, given as a fraction of the path length.
    /// With ball_size 1, path length 100 and count 2 it jumps 0.02 of the duration ahead. Both
    /// directions use the same formula, so the sign of count decides which way it moves.
    /// </summary>
    public void BallShift(string direction, int count) {
        float time = t.ElapsedDirectionalPercentage();
        float goto_time;
        float size = balldir.GetComponent<BallDirector>().ball_size;
        float path_length = t.PathLength();
        float percent_n = size / path_length;

        if(direction == "FORWARD") {
            //FORWARDがspeed > 0。つまり時間も進む方向なので、足す
            goto_time = t.Duration(true) * (time + percent_n * count);
            t.Goto(goto_time, true);
        } else if(direction == "REWIND") {
            goto_time = t.Duration(true) * (time + percent_n * count);
            t.Goto( goto_time, true);
        }
    }

    /// <summary>
    /// Turns a shot ball into a chain ball: it gets its own path tween, placed elapse_time seconds
    /// into the path. Unlike in Start, the tween has no OnComplete callback.
    /// </summary>
    public void Insert(float elapse_time, int index) {
        waypoints = balldir.GetComponent<BallDirector>().waypoints;
        speed = balldir.GetComponent<BallDirector>().ball_speed;
        // Resets position and rotation to the path start before the tween is built, so the tween
        // starts from the first waypoint.
        transform.position = balldir.GetComponent<BallDirector>().waypoints[0];
        transform.localRotation = Quaternion.Euler(0, 0, 0);
        t = transform.DOPath (waypoints.ToArray (), speed, pathType)
            .SetOptions (false)
            .SetLookAt(0.001f)
            .SetEase (Ease.Linear)
            .SetLoops(1);
        
        t.Goto(elapse_time);

        Time.timeScale = 1;

        // Balls placed on the lower half of the path (y < 0) tell their BallRotation child that
        // they are below the axis.
        if (t.PathGetPoint (t.ElapsedPercentage (false)).y < 0) {
            gameObject.GetComponentInChildren<BallRotation> ().is_minus_y = true;
        }
    }

    /// <summary>
    /// Runs when the path tween of a chain ball from Start reaches the end of the path.
    /// </summary>
    public void MyCallback() {

        // The head reaching the end of the path ends the game.
        if(gameObject.CompareTag("Ball_Head")) {

            gamedir.GetComponent<GameDirector> ().game = GameDirector.GAME.OVER;
        } else if(index == balldir.GetComponent<BallDirector>().ball.Count - 1) {
            GameObject[] ball_array = GameObject.FindGameObjectsWithTag ("Ball");

            for(int i = 0; i < ball_array.Length; i++) {
                Destroy (ball_array [i]);
            }

        }else {
            // Any other ball is only removed on its own.
            DestroyObject(gameObject);
        }
    }
}
