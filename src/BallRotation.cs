/*
 * Each frame turns its object rotate_speed degrees about y, the other way when is_minus_y is set.
 */
using UnityEngine;

public class BallRotation : MonoBehaviour
{
    public bool is_minus_y;
    public float rotate_speed = 5f;

    void Update()
    {
        if (is_minus_y)
        {
            transform.Rotate(0, -rotate_speed, 0);
        }
        else
        {
            transform.Rotate(0, rotate_speed, 0);
        }
    }
}
