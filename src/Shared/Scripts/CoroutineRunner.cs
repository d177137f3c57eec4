using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for plain classes. They are hosted on a hidden GameObject that is made when
/// first needed and kept across scene loads, so they outlive the scene that started them.
/// </summary>
public class CoroutineRunner
{
	/// <summary>
	/// The component that owns the coroutines.
	/// </summary>
	private class Host : MonoBehaviour
	{
	}

	private Host _host;

	/// <summary>
	/// Made again if the previous one was destroyed.
	/// </summary>
	private Host host
	{
		get
		{
			if (_host == null)
			{
				var go = new GameObject("CoroutineRunner");
				go.hideFlags = HideFlags.HideInHierarchy;
				Object.DontDestroyOnLoad(go);
				_host = go.AddComponent<Host>();
			}
			return _host;
		}
	}

	public Coroutine Run(IEnumerator routine)
	{
		return host.StartCoroutine(routine);
	}

	/// <summary>
	/// Stopping a null or finished coroutine does nothing.
	/// </summary>
	public void Stop(Coroutine routine)
	{
		if (routine != null && _host != null)
		{
			_host.StopCoroutine(routine);
		}
	}
}
