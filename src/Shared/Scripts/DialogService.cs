using System.Collections;
using Shared.Scripts.Services;
using UnityEngine;
using Zenject;

namespace Shared.Scripts
{
	/// <summary>
	/// Shows the shared OK and yes/no dialogs over the current scene. Each call loads a fresh
	/// dialog scene and removes it when the dialog has closed.
	/// </summary>
	public class DialogService
	{
		[Inject] private SceneDirector _director = null;

		public IEnumerator RunOKDialog(string title, string message)
		{
			var load = _director.AddNewScene<OKDialogRoot>();
			yield return load;
			yield return load.Root.Ready;
			yield return load.Root.RunDialogRoutine(title, message);
			Object.Destroy(load.Root.gameObject);
		}

		/// <summary>
		/// The owner runs the dialog's coroutine; the task completes with the answer, or is
		/// cancelled when the dialog is cancellable and cancelled.
		/// </summary>
		public DialogAsyncTask<bool> RunDialog(MonoBehaviour owner, string title, string message, string yes, string no, bool cancellable)
		{
			var result = new DialogAsyncTask<bool>();
			owner.StartCoroutine(RunChoiceRoutine(result, title, message, yes, no, cancellable));
			return result;
		}

		private IEnumerator RunChoiceRoutine(DialogAsyncTask<bool> result, string title, string message, string yes, string no, bool cancellable)
		{
			var load = _director.AddNewScene<ChoiceDialogRoot>();
			yield return load;
			yield return load.Root.Ready;
			yield return load.Root.DialogRoutine(result, title, message, yes, no, cancellable);
			Object.Destroy(load.Root.gameObject);
		}
	}
}
