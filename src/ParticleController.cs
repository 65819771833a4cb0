/*
 * Spawns an explosion prefab at a given position, choosing it by exact material name or, for
 * bombs, using a dedicated prefab.
 */
using UnityEngine;


public class ParticleController : MonoBehaviour
{

	public GameObject explosion_R;
	public GameObject explosion_G;
	public GameObject explosion_B;
	public GameObject explosion_P;
	public GameObject explosion_Bomb;
	public GameObject explosion_T;
	
	void Start()
	{
	}

	void Update()
	{
	}

	public void Explosion(Vector3 position, string mat_name)
	{
		// Names must match exactly, including the " (Instance)" suffix Unity adds to per-renderer
		// material copies; any other name spawns nothing.
		if (mat_name == "ball_R (Instance)")
		{
            Instantiate(explosion_R, position, Quaternion.identity);
        }
		if (mat_name == "ball_G (Instance)")
		{
            Instantiate(explosion_G, position, Quaternion.identity);
        }
		if (mat_name == "ball_B (Instance)")
		{
            Instantiate(explosion_B, position, Quaternion.identity);
        }
		if (mat_name == "ball_P (Instance)")
		{
            Instantiate(explosion_P, position, Quaternion.identity);
        }
		if (mat_name == "ball_T (Instance)")
		{
            Instantiate(explosion_T, position, Quaternion.identity);
        }
	}
	/// <summary>
	/// Takes no name, so it always spawns explosion_Bomb.
	/// </summary>
	public void Explosion_Bomb(Vector3 position)
	{
            Instantiate(explosion_Bomb, position, Quaternion.identity);
	}

}
