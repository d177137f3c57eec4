using UnityEngine;

namespace Shared.Scripts
{
	/// <summary>
	/// Full scene changes: the curtains close, the new root scene replaces the old one, and they
	/// open again.
	/// </summary>
	public interface ICurtains
	{
		Coroutine ChangeScene<T>() where T : SceneRoot;
		Coroutine ChangeSceneT<T, TP>(TP param) where T : SceneRootT<TP>;
	}
}
