/*
 * After a one-second delay, DOTween moves this object toward the upper left and shrinks it to 0.3
 * scale over 0.7 seconds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;


public class PresentBonusLevelController : MonoBehaviour
{

	void Start()
	{
		this.gameObject.transform.DOMove(new Vector3(-8.5f, 4.5f,-2.0f),0.7f).SetDelay(1.0f).SetEase(Ease.InQuad);
		this.gameObject.transform.DOScale(new Vector3(0.3f,0.3f,0.3f), 0.7f).SetDelay(1.0f);
	}

	void Update()
	{

	}



}
