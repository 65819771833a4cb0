/*
 * After a one-second delay, moves this object toward the upper left and shrinks it to 0.25 scale,
 * centring it first in Story mode.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;


public class PresentLevelController : MonoBehaviour
{

	void Start()
	{
		// Other modes start the tween from the position set in the scene.
		if (TitleDirector.game_mode == "Story")
        {
            this.gameObject.transform.position = new Vector3(0.0f, 0.0f, -2.0f);
        }

		this.gameObject.transform.DOMove(new Vector3(-8.5f, 5.3f,-2.0f), 0.7f).SetDelay(1.0f).SetEase(Ease.InQuad);
		this.gameObject.transform.DOScale(new Vector3(0.25f,0.25f,0.25f), 0.7f).SetDelay(1.0f);
	}

	void Update()
	{

	}



}
