using System.Collections;
using UnityEngine;

namespace Shared.Scripts
{
	/// <summary>
	/// Something that can run coroutines for an object that is not a MonoBehaviour itself.
	/// </summary>
	public interface IAsyncRunner
	{
		Coroutine StartCoroutine(IEnumerator coroutine);
	}
}
