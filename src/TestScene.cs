/*
 * Turns this object one degree about y each frame, so its speed tracks frame rate.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;


public class TestScene : MonoBehaviour
{

	void Start()
	{

	}

	void Update()
	{
			transform.Rotate(0.0f,-1.0f,-0.0f);
	}
}
