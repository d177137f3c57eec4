/*
 * Replays a DragonBones armature animation in a coroutine until StopAnimation clears the flag and
 * stops all coroutines on this behaviour.
 */
using System.Collections;
using DragonBones;
using UnityEngine;

public class AutoPlayBones : MonoBehaviour
{
	private bool _loopAnimation;

	private void Start()
	{
	}

	private IEnumerator AnimationRoutine()
	{
		UnityArmatureComponent animationComponent = GetComponent<UnityArmatureComponent>();
		while (_loopAnimation)
		{
			animationComponent.dbanimation.Play("animtion0", 1);
			while (!animationComponent.dbanimation.isCompleted)
			{
				yield return null;
			}
			// Once complete, waits the configured duration, then a random 0.5 to 1.9 seconds,
			// before playing again.
			yield return new WaitForSeconds(animationComponent.dbanimation.animationConfig.duration);
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1.9f));
		}
	}

	public void StartAnimation()
	{
		_loopAnimation = true;
		StartCoroutine(AnimationRoutine());
	}

	public void StopAnimation()
	{
		_loopAnimation = false;
		StopAllCoroutines();
	}
}
