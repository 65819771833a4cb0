/*
 * Loads balls from BallGenerator and shoots them on click, but only while the game is in PLAY. A
 * click shoots only when a ball is loaded. The next ball is loaded once the last shot ball is gone
 * or at least 1 unit from the gun. Shoot moves the ball in a straight line at constant speed for
 * shoot_distance, here 30 units over 30 / 25 = 1.2 s. It also hands a pending targeting mark from
 * BallDirector to that ball and clears the flag.
 */
using UnityEngine;
using DG.Tweening;

public class PlayerController : MonoBehaviour
{
    public float shoot_speed = 25f;
    public float shoot_distance = 30f;

    private GameObject ballgen;
    private GameObject balldir;
    private GameObject gamedir;
    private GameObject load_ball;
    private GameObject shoot_ball;
    private Vector3 gun_position;

    void Start()
    {
        ballgen = GameObject.Find("BallGenerator");
        balldir = GameObject.Find("BallDirector");
        gamedir = GameObject.Find("GameDirector");
    }

    void Update()
    {
        if (gamedir.GetComponent<GameDirector>().game == GameDirector.GAME.PLAY)
        {
            if (load_ball != null && Input.GetMouseButtonDown(0))
            {
                Shoot(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            }

            //撃った球が銃口を離れてから次を込める
            if (load_ball == null && (shoot_ball == null || (shoot_ball.transform.position - gun_position).magnitude >= 1f))
            {
                load_ball = ballgen.GetComponent<BallGenerator>().BallAdd("Player");
                gun_position = load_ball.transform.position;
            }
        }
    }

    void Shoot(Vector3 target)
    {
        // z is dropped so the aim stays in the plane. A click exactly on the gun gives a zero way:
        // nothing is shot and the ball stays loaded.
        Vector3 way = new Vector3(target.x - gun_position.x, target.y - gun_position.y, 0);
        if (way.magnitude > 0)
        {
            // Detaching keeps the world position, so the move starts from the gun.
            load_ball.transform.parent = null;
            load_ball.GetComponent<BallController>().state = BallController.STATE.SHOOT;

            if (balldir.GetComponent<BallDirector>().sball_targeting)
            {
                load_ball.GetComponent<BallController>().sball = BallGenerator.SBall.TARGETING;
                balldir.GetComponent<BallDirector>().sball_targeting = false;
            }

            load_ball.transform.DOMove(gun_position + way * (shoot_distance / way.magnitude), shoot_distance / shoot_speed).SetEase(Ease.Linear);
            shoot_ball = load_ball;
            load_ball = null;
        }
    }
}
