/*
 * Plays four sound effects, one method per clip, through the AudioSource on the same object.
 * PlayOneShot lets clips overlap rather than cut each other off. Without an AudioSource,
 * GetComponent gives null and the calls throw.
 */
using UnityEngine;

public class SoundPoolController : MonoBehaviour
{
    public AudioClip se_obstacle;
    public AudioClip se_ball_inserting;
    public AudioClip se_n_ball_destroy;
    public AudioClip se_b_ball_destroy;

    public void PlaySound_Obstacle()
    {
        GetComponent<AudioSource>().PlayOneShot(se_obstacle);
    }

    public void PlaySound_BallInserting()
    {
        GetComponent<AudioSource>().PlayOneShot(se_ball_inserting);
    }

    public void PlaySound_NBallDestroy()
    {
        GetComponent<AudioSource>().PlayOneShot(se_n_ball_destroy);
    }

    public void PlaySound_BBallDestroy()
    {
        GetComponent<AudioSource>().PlayOneShot(se_b_ball_destroy);
    }
}
