/*
 * Spins the sprite clockwise forever, one turn per 10 seconds; after 7 seconds it fades out over 1
 * second and the object is deactivated.
 */
using DG.Tweening;
using UnityEngine;

public class CarIndicator : MonoBehaviour
{
	private SpriteRenderer spriteRenderer;
	
	private void Awake()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	private void Start()
	{
		Sequence sequence = DOTween.Sequence();
		sequence.Append(transform.DOLocalRotate(new Vector3(0f, 0f, -360f), 10f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear));
		sequence.SetLoops(-1);
		DOVirtual.DelayedCall(7f, () => { spriteRenderer.DOFade(0f, 1f).OnComplete(() => { gameObject.SetActive(false); }); });
	}
}
