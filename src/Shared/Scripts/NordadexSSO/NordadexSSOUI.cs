/*
 * Drives a sign-in, sign-up and password-reset flow for an online account service and shows the
 * signed-in user's details. Service calls are wrapped as coroutines that wait for their callback
 * to fire, and those callbacks record results in the shared taskErrorMsg and taskSuccessMsg
 * fields. RunBackgroundTask clears these fields, runs one of those coroutines behind a loading
 * overlay, then shows whichever message was set. RunLoginFlow chains dialogs and tasks in loops
 * that repeat until those fields report success. LogIn publishes a start message and builds the
 * stop state, which the tasks fill in. CancelSSO or Hide later publishes that stop state.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using TorsaNix.OAuth2;
using TorsaNix.RestApi;
using TorsaNix.Utils;
using RentaBex.Common.Plugin.Domain;
using TorsaNix.Web;
using BestHTTP;
using DG.Tweening;
using Game.Localisation;
using Shared.Nordadex;
using Shared.Scripts.Services;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;
using Input = UnityEngine.Input;

namespace Shared.Scripts.NordadexSSO
{
	/// <summary>
	/// Receives CancelMsg and ResetPasswordMsg through HandleMessage; other messages are left for
	/// other handlers.
	/// </summary>
	public class NordadexSSOUI : MonoBehaviour, IGameMessageHandler
	{
		/* Login details UI */
		[SerializeField, Required]
		private CanvasGroup _closeButton;

		[Header("Dialogs"), SerializeField, Required]
		private GameObject _loadingOverlay;
		[SerializeField, Required]
		private GameObject _dialogsContainer;

		[SerializeField, Required]
		private SSODialog _welcomeDialog;

		[SerializeField, Required]
		private SSODialog _loginDialog;

		[SerializeField, Required]
		private SSODialog _passwordDialog;

		[SerializeField, Required]
		private SSODialog _loginNamePasswordDialog;

		[Header("Details UI"), SerializeField, Required]
		private CanvasGroup _userDetails;
		[SerializeField, Required]
		private Text _userDetailsName;
		[SerializeField, Required]
		private LLFontStyler _userDetailNameFontStyler;
		[SerializeField, Required]
		private TMP_Text _userDetailsEmail;
		[SerializeField, Required]
		private TMP_Text _userDetailsValidated;
		[SerializeField, Required]
		private GameObject _resendActivationEmailButton;
		[SerializeField, Required]
		private GameObject _logOutButton;
		[SerializeField, Required]
		private GameObject _logInButton;

		[Inject]
		private NordadexService _nordadexService;
		[Inject]
		public DialogService _dialogs;
		[Inject]
		private LLLocalisationService _localisation;
		[Inject]
		private BackButtonManager _backBtnMgr;
		[Inject]
		private PubSubService _pubSub;
		[Inject]
		private GameSessionService _gameSesh;
		[Inject]
		private SceneDirector _director;

		private AiUnity.NLog.Core.NLogger logger
		{
			get
			{
				// The logger is created on first use and then reused.
				_logger = _logger ?? NLogManager.Instance.GetLogger(this);
				return _logger;
			}
		}

		/// <summary>
		/// Analytics record for the current session: created by LogIn, filled in by the tasks, and
		/// published and cleared by CancelSSO or Hide.
		/// </summary>
		private ConnectNordadexStopMessage _stopState;

		private AiUnity.NLog.Core.NLogger _logger;
		/// <summary>
		/// Callbacks supplied by DisplaySSO; DoLogin needs _authenticate to be set, so DisplaySSO
		/// must run before the flow.
		/// </summary>
		private Action<string, string, Action<OAuthError>> _authenticate;
		private Action _onSSOSucceeded;
		private Action _abortSSO;
		/// <summary>
		/// Kept so CancelSSO and Hide can stop the flow started by DisplaySSO.
		/// </summary>
		private IEnumerator _flowRoutine;
		/// <summary>
		/// Shared with each dialog for the whole flow, and set to null when the flow finishes;
		/// ResetPasswordMsg reads it.
		/// </summary>
		private NordadexSSOContext _currentContext;

		public IEnumerator EvaluatePassword(string password, Action<ApiEvaluatePasswordResponse, Exception> onComplete)
		{
			// Passwords of this length or shorter get score 0 without a request, so "abcd" (length
			// 4) is refused and "abcde" is sent.
			const int minimumPasswordLength = 4;

			// We don't want to spam the API every keystroke, so we give an early constraint where the password is too short.
			if (string.IsNullOrEmpty(password) || password.Length <= minimumPasswordLength)
			{
				_stopState.last_error = "sso_login_too_short";
				onComplete(new ApiEvaluatePasswordResponse
				{
					score = 0,
					feedback = new ApiEvaluatePasswordResponse.Feedback
					{
						warning = _localisation.GetText("sso_login_too_short"),
					}
				},
				null);
				yield break;
			}

			// The password goes in a form body, not in the address, where logs and proxies would keep it.
			var request = new HTTPRequest(new Uri("https://lambda.nordadex.net/passwords/strength"), HTTPMethods.Post);
			request.SetHeader("Content-Type", "application/x-www-form-urlencoded");
			request.RawData = Encoding.UTF8.GetBytes("pw=" + Uri.EscapeDataString(password));
			// The request uses the first entry of the service's public key list as its key header.
			request.AddHeader("x-api-key", _nordadexService.NetworkParameters.RestAPIPinPublicKeys[0]);

			request.Send();
			// The request is sent first; the nested coroutine then only waits for it to finish.
			yield return StartCoroutine(request);

			// With no response, the caller receives a null result and the request's exception.
			if (request.Response == null)
			{
				onComplete(null, request.Exception);
			}
			else
			{
				var response = JsonUtility.FromJson<ApiEvaluatePasswordResponse>(request.Response.DataAsText);
				onComplete(response, null);
			}
		}

		/// <summary>
		/// Asks the service to send the activation mail again and waits for its callback; the
		/// messages are cleared here because RunBackgroundTask shows them when this returns.
		/// </summary>
		public IEnumerator ResendActivationEmail(User user)
		{
			var awaitingResponse = true;

			taskSuccessMsg = null;
			taskErrorMsg = null;

			// With no email there is nothing to send, so the routine ends without a request and
			// without setting a message.
			if (user.Email == null)
			{
				logger.Warn("SSO User email null when resending activation email.");
				_stopState.last_error = "sso_email_send_error";

				yield break;
			}

			var ep = new UpdateEmailEndpoint(_nordadexService.OAuthGate, _nordadexService.NetworkParameters, user.Email);
			ep.Execute(error =>
			{
				awaitingResponse = false;

				if (error != null)
				{
					logger.Warn("SSO Error sending new activation email: " + error);
					_stopState.last_error = "sso_email_send_error";
					taskErrorMsg = _localisation.GetText("sso_email_send_error");
				}
				taskSuccessMsg = _localisation.GetText("sso_activation_email_sent");
			});

			// The callback clears the flag, and this loop waits one frame per pass until it does;
			// the other task coroutines wait the same way.
			while (awaitingResponse)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Entry point for the resend button; with no signed-in user, nothing starts.
		/// </summary>
		public void ResendActivationEmail()
		{
			if (_nordadexService.CurrentUser == null)
			{
				// The resend activation button shouldn't be active in this instance, however
				// that may not always be true in later integrations.
				return;
			}

			StartCoroutine(RunBackgroundTask(ResendActivationEmail(_nordadexService.CurrentUser)));
		}

		/// <summary>
		/// Fetches the current user, stores the result (or null on error) in the service, and
		/// redraws the details panel either way.
		/// </summary>
		public IEnumerator GetUserDetails()
		{
			var awaitingResponse = true;

			var ep = new GetUserDetailsEndpoint(_nordadexService.OAuthGate, _nordadexService.NetworkParameters, Extras.None);
			ep.Execute((user, error) =>
			{
				awaitingResponse = false;

				if (error != null)
				{
					logger.Info("SSO Error getting user: " + error);
					// A failed fetch clears the user, and the details show that.
					_nordadexService.SetUser(null);

					RefreshDetailsUI();
				}
				else
				{
					_nordadexService.SetUser(user);

					RefreshDetailsUI();
				}
			});

			while (awaitingResponse)
			{
				yield return null;
			}
		}

		private void RefreshDetailsUI()
		{
			var currentUser = _nordadexService.CurrentUser;
			var isLoggedIn = currentUser != null;
			// Validated is nullable, and a missing value counts as not validated.
			var isUserValidated = isLoggedIn && currentUser.Validated.HasValue && currentUser.Validated.Value;

			var name = isLoggedIn ? currentUser.LoginName : string.Empty;
			var email = isLoggedIn ? currentUser.Email : string.Empty;

			_userDetailsName.text = name;
			_userDetailNameFontStyler.UpdateStyle();
			_userDetailsEmail.text = email;
			_userDetailsValidated.text = isUserValidated ? _localisation.GetText("sso_login_validated") : _localisation.GetText("sso_login_not_validated");
			// The resend button appears only for a signed-in user who is not validated, for
			// example a user whose Validated has no value.
			_resendActivationEmailButton.SetActive(isLoggedIn && !isUserValidated);
			_logInButton.SetActive(!isLoggedIn);
			_logOutButton.SetActive(isLoggedIn);
		}

		/// <summary>
		/// Signs in with the context's email and password through the callback from DisplaySSO. On
		/// success it sets taskSuccessMsg, which the flow's retry loops use to stop.
		/// </summary>
		public IEnumerator DoLogin(NordadexSSOContext context)
		{
			var awaitingResponse = true;

			taskErrorMsg = null;
			taskSuccessMsg = null;

			_authenticate(context.userEmail, context.userPassword, error =>
			{
				awaitingResponse = false;

				if (error != null)
				{
					logger.Warn("Failed login: " + error);
					_stopState.last_error = "sso_login_failed";
					taskErrorMsg = _localisation.GetText("sso_login_failed");
				}
				else
				{
					logger.Info("SSO Login complete");
					taskSuccessMsg = _localisation.GetText("sso_login_success");
					// Hands control back to the code that asked for sign-in.
					_onSSOSucceeded();
				}
			});

			while (awaitingResponse)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Starts an "organic" connect session: it publishes the start message and then shows the
		/// panel with fresh user details.
		/// </summary>
		public void LogIn()
		{
			var startMsg = new ConnectNordadexStartMessage
			{
				signin_session_id = _gameSesh.SigninSessionId,
				connect_path = "organic",
			};

			_pubSub.Publish(CalmeFenChannels.NordadexSSO, startMsg);

			// The stop state copies the session id and path from the start message, so both
			// messages describe the same session.
			_stopState = new ConnectNordadexStopMessage(startMsg);

			gameObject.SetActive(true);
			StartCoroutine(GetUserDetails());
		}

		/// <summary>
		/// Signs out the game session and the auth gate, then clears the stored user so the panel
		/// shows the logged-out state.
		/// </summary>
		public void LogOut()
		{
			_gameSesh.OnSignOut();
			_nordadexService.OAuthGate.LogOut();
			_nordadexService.SetUser(null);

			RefreshDetailsUI();
		}

		/// <summary>
		/// Checks that all three fields are filled in and that the login is free, then creates the
		/// account.
		/// </summary>
		private IEnumerator DoSignUp(NordadexSSOContext context)
		{
			// Create both login and password
			var awaitingResponse = true;

			taskErrorMsg = null;
			taskSuccessMsg = null;

			if (string.IsNullOrEmpty(context.userLogin) || string.IsNullOrEmpty(context.userPassword) || string.IsNullOrEmpty(context.userEmail))
			{
				_stopState.last_error = "sso_error_enter_login_email_password";
				taskErrorMsg = _localisation.GetText("sso_error_enter_login_email_password");
				yield break;
			}

			// The login must be valid and free. A login the search refuses (too short, forbidden
			// characters) keeps the search's message; a nonzero userID after the search means the
			// name is taken; a failed search leaves the ID at 0 and sign-up goes ahead.
			yield return FindUserIDByLogin(context);

			if (taskErrorMsg != null)
			{
				yield break;
			}

			if (context.userID != 0)
			{
				_stopState.last_error = "sso_error_login_exists";
				taskErrorMsg = _localisation.GetText("sso_error_login_exists");
				yield break;
			}

			var ep = new UserSignUpEndpoint(_nordadexService.OAuthGate, _nordadexService.NetworkParameters,
				context.userLogin, context.userPassword, context.userEmail, context.subscribeNewsletter);
			ep.Execute((response, error) =>
			{
				awaitingResponse = false;

				if (error != null)
				{
					logger.Warn("SSO Sign up error: " + error);
					// The server's own error description becomes both the message shown and the
					// recorded last error.
					taskErrorMsg = error.error_description;
					_stopState.last_error = taskErrorMsg;
				}
				else
				{
					logger.Info("SSO Sign up complete");
					taskSuccessMsg = _localisation.GetText("sso_signup_success");
				}
			});

			while (awaitingResponse)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Requests a reset mail for the user found earlier in the flow; with no context or a
		/// userID of 0, it does nothing.
		/// </summary>
		private IEnumerator ResetPassword(NordadexSSOContext context)
		{
			if (context == null || context.userID == 0)
			{
				yield break;
			}

			var awaitingResponse = true;

			taskErrorMsg = null;
			taskSuccessMsg = null;

			var ep = new ResetPasswordEndpoint(_nordadexService.OAuthGate, _nordadexService.NetworkParameters, context.userID);

			// The reset is recorded in the stop state before the request, so it stays recorded
			// even if the request fails.
			_stopState.reset_password = "TRUE";

			ep.Execute(resetError =>
			{
				awaitingResponse = false;

				if (resetError != null)
				{
					logger.Warn("SSO Error resetting password: " + resetError);
					taskErrorMsg = resetError.error;
					_stopState.last_error = taskErrorMsg;
				}
				else
				{
					logger.Info("SSO Password reset email sent.");
					taskSuccessMsg = _localisation.GetText("sso_password_reset_email_sent");
				}
			});

			while (awaitingResponse) yield return null;
		}

		/// <summary>
		/// Checks the login's format, then looks it up. Format errors are set as fixed English text
		/// and not recorded in the stop state.
		/// </summary>
		public IEnumerator FindUserIDByLogin(NordadexSSOContext context)
		{
			var awaitingResponse = true;

			// userID is reset first, so 0 afterwards means "not found or search failed" and never
			// a result from an earlier search.
			context.userID = 0;
			
			taskErrorMsg = null;
			taskSuccessMsg = null;

			if (string.IsNullOrEmpty(context.userLogin))
			{
				taskErrorMsg = "Please provide a login to search for.";
				yield break;
			}

			// A login of 3 characters or fewer is refused here without a request.
			if (context.userLogin.Length < 4)
			{
				taskErrorMsg = "Login must be longer than 4 characters.";
				yield break;
			}

			if (context.userLogin.Any(x => "()#|@^*%§!?:;.,$~".Contains(x)))
			{
				taskErrorMsg = "Login cannot contain ()#|@^*%§!?:;.,$~";
				yield break;
			}

			var loginEP = new SearchByLoginEndpoint(_nordadexService.OAuthGate, _nordadexService.NetworkParameters, context.userLogin, Extras.None, -1, -1);
			loginEP.Execute((response, error) =>
			{
				awaitingResponse = false;

				if (error != null)
				{
					logger.Warn("SSO: Error performing login search request.");
				}
				else if (response.TotalElement > 0)
				{
					// When several accounts match, the first element's ID is used.
					context.userID = response.Elements[0].UserId;
				}
			});

			while (awaitingResponse)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Validates the email, then looks up its account; an invalid email sets an error, while a
		/// failed search sets none and leaves userID at 0.
		/// </summary>
		public IEnumerator FindUserIDByEmail(NordadexSSOContext context)
		{
			var awaitingResponse = true;
			context.userID = 0;

			taskErrorMsg = null;
			taskSuccessMsg = null;

			if (string.IsNullOrEmpty(context.userEmail) || !EmailFormatValidator.IsValidEmail(context.userEmail))
			{
				_stopState.last_error = "sso_invalid_email_message";
				taskErrorMsg = _localisation.GetText("sso_invalid_email_message");
				yield break;
			}

			var emailEP = new SearchByEmailEndpoint(_nordadexService.OAuthGate, _nordadexService.NetworkParameters, context.userEmail, Extras.None);
			emailEP.Execute((response, error) =>
			{
				awaitingResponse = false;
				if (error != null)
				{
					logger.Warn("SSO: Error performing email search request.");
				}
				else if (response.TotalElement > 0)
				{
					context.userID = response.Elements[0].UserId;
				}
			});

			while (awaitingResponse)
			{
				yield return null;
			}
		}

		/// <summary>
		/// The login dialog's input is tried as an email first and then as a login name. An input
		/// that is not an email sets an error in the first step, and the second step clears it.
		/// </summary>
		private IEnumerator FindUserID(NordadexSSOContext context)
		{
			yield return FindUserIDByEmail(context);

			if (context.userID == 0)
			{
				yield return FindUserIDByLogin(context);
			}
		}

		/// <summary>
		/// Clears both messages, keeps the overlay up for the task's whole run, then shows one
		/// dialog. The error dialog is shown in preference to the success dialog.
		/// </summary>
		public IEnumerator RunBackgroundTask(IEnumerator task, bool showMessages = true)
		{
			taskErrorMsg = null;
			taskSuccessMsg = null;

			_loadingOverlay.SetActive(true);
			yield return task;
			_loadingOverlay.SetActive(false);

			if (!showMessages)
			{
				yield break;
			}

			// A task that set neither message shows no dialog.
			if (taskErrorMsg != null)
			{
				yield return _dialogs.RunOKDialog(_localisation.GetText("ui_common_error"), taskErrorMsg);
			}
			else if (taskSuccessMsg != null)
			{
				yield return _dialogs.RunOKDialog(_localisation.GetText("ui_common_success"), taskSuccessMsg);
			}
		}

		/// <summary>
		/// Hides the close button and details panel, then asks whether the user has an account.
		/// Existing users look up their account and then enter a password. New users enter an
		/// email, which leads to sign-in if the account exists and to sign-up if it does not.
		/// Afterwards the UI is restored.
		/// </summary>
		public IEnumerator RunLoginFlow()
		{
			logger.Info("SSO Flow started");

			_currentContext = new NordadexSSOContext { ssoService = this };

			foreach (Transform child in _dialogsContainer.transform)
			{
				child.gameObject.SetActive(false);
			}

			_closeButton.DOKill();
			_userDetails.DOKill();

			// The fades end by deactivating the objects, so they are also invisible to input.
			_closeButton.DOFade(0f, 0.3f).OnComplete(() => _closeButton.gameObject.SetActive(false));
			_userDetails.DOFade(0f, 0.3f).OnComplete(() => _userDetails.gameObject.SetActive(false));

			// STEP 1: Do you have an Nordadex account?
			var hasAccountResult = _dialogs.RunDialog(this, _localisation.GetText("sso_nordadex_account_title"),
				_localisation.GetText("sso_have_nordadex_account"),
				_localisation.GetText("ui_common_yes"),
				_localisation.GetText("ui_common_no"),
				false);

			yield return hasAccountResult;

			var hasAccount = hasAccountResult.Result;

			if (hasAccount)
			{
				// STEP 2: Enter login
				bool validLoginEntered = false;

				while (!validLoginEntered)
				{
					yield return _loginDialog.ShowDialog(_currentContext);
					// Messages are suppressed here because the loop below shows its own "not
					// found" dialog.
					yield return RunBackgroundTask(FindUserID(_currentContext), showMessages: false);

					if (_currentContext.userID == 0)
					{
						_stopState.last_error = "sso_error_account_not_found";
						yield return _dialogs.RunOKDialog(string.Empty, _localisation.GetText("sso_error_account_not_found"));
					}
					else
					{
						validLoginEntered = true;
					}
				}

				// Step 3: Enter password
				do
				{
					yield return _passwordDialog.ShowDialog(_currentContext);
					// DoLogin sets taskSuccessMsg only on success, so a wrong password shows the
					// error and reopens the password dialog.
					yield return RunBackgroundTask(DoLogin(_currentContext));
				}
				while (taskSuccessMsg == null); // Loop until successful

				// Step 4: Login Complete
				_stopState.is_signin_complete = "TRUE";
			}
			else
			{
				// STEP 2: Enter email
				bool emailAccepted;

				do
				{
					yield return _welcomeDialog.ShowDialog(_currentContext);
					yield return RunBackgroundTask(FindUserIDByEmail(_currentContext));

					// Only an invalid email loops back; a search that finds nothing is accepted
					// and leads to sign-up.
					emailAccepted = taskErrorMsg == null;
				}
				while (!emailAccepted);

				// A nonzero ID means the email already has an account, so the user signs in
				// instead of creating one.
				if (_currentContext.userID != 0)
				{
					//Sign In with email
					do
					{
						yield return _passwordDialog.ShowDialog(_currentContext);
						yield return RunBackgroundTask(DoLogin(_currentContext));
					}
					while (taskSuccessMsg == null);

					// Signed In
					_stopState.is_signin_complete = "TRUE";
				}
				else
				{
					//Create Account
					do
					{
						yield return _loginNamePasswordDialog.ShowDialog(_currentContext);
						yield return RunBackgroundTask(DoSignUp(_currentContext));
					}
					while (taskSuccessMsg == null);

					var createAccountMsg = new CreateNordadexAccountMessage(_stopState);

					// bool.ToString gives "True" or "False", so this sends "TRUE" or "FALSE",
					// matching the stop message's flags.
					createAccountMsg.is_email_opt_in = _currentContext.subscribeNewsletter.ToString().ToUpperInvariant();

					// After the account-created message is sent, the new account is signed in once
					// with no retry loop.
					_pubSub.Publish(CalmeFenChannels.NordadexSSO, createAccountMsg);

					// Account Created
					_stopState.is_signin_complete = "TRUE";

					// Now login
					yield return RunBackgroundTask(DoLogin(_currentContext));
				}
			}

			// Flow complete, reset the context to null
			_currentContext = null;

			// We restore the previous UI state.
			_closeButton.DOKill();
			_userDetails.DOKill();

			_closeButton.gameObject.SetActive(true);
			_userDetails.gameObject.SetActive(true);

			_closeButton.DOFade(1f, 0.3f);
			_userDetails.DOFade(1f, 0.3f);

			// Removes the cancel handler pushed by DisplaySSO, because the flow has finished on
			// its own.
			_backBtnMgr.Pop(CancelSSO);
		}

		/// <summary>
		/// Installed as the service's ssoHandler by Show. It stores the callbacks, makes the back
		/// button cancel, and starts the flow.
		/// </summary>
		private void DisplaySSO(Action<string, string, Action<OAuthError>> authenticate, Action onSSOSucceeded, Action abortSSO)
		{
			_authenticate = authenticate;
			_onSSOSucceeded = onSSOSucceeded;
			_abortSSO = abortSSO;

			_backBtnMgr.Push(CancelSSO);

			_flowRoutine = RunLoginFlow();
			StartCoroutine(_flowRoutine);
		}

		private void CancelSSO()
		{
			// Detaches the handler first so the service stops routing sign-in requests here.
			_nordadexService.ssoHandler = null;

			if (_abortSSO != null)
			{
				_abortSSO();
			}

			// Stops the flow wherever it is waiting; dialogs it left open are hidden just below.
			StopCoroutine(_flowRoutine);

			foreach (Transform child in _dialogsContainer.transform)
			{
				child.gameObject.SetActive(false);
			}

			// The stop state is published at most once per session, because it is then cleared.
			if (_stopState != null)
			{
				_pubSub.Publish(CalmeFenChannels.NordadexSSO, _stopState);
				_stopState = null;
			}

			_closeButton.DOKill();
			_userDetails.DOKill();

			_closeButton.gameObject.SetActive(true);
			_userDetails.gameObject.SetActive(true);

			_closeButton.DOFade(1f, 0.3f);
			_userDetails.DOFade(1f, 0.3f);

			// The back button may already have popped this handler, so it is removed only if it is
			// still present.
			if (_backBtnMgr.ContainsAction(CancelSSO))
			{
				_backBtnMgr.Pop(CancelSSO, success: true);
			}

			// Tells the scene director that the SSO root is the active dialog again.
			_director.OnDialogShown(gameObject.GetComponentInParent<NordadexSSORoot>());
		}

		/// <summary>
		/// The panel is redrawn now from the stored user, and again when the authorisation check
		/// calls back.
		/// </summary>
		public void Show()
		{
			gameObject.SetActive(true);

			_nordadexService.CheckAuthorisation(RefreshDetailsUI);

			_nordadexService.ssoHandler = DisplaySSO;

			RefreshDetailsUI();
		}

		/// <summary>
		/// Hides the panel the same way CancelSSO does, but leaves the UI fades and the back-button
		/// stack unchanged.
		/// </summary>
		public void Hide()
		{
			_nordadexService.ssoHandler = null;

			if (_abortSSO != null)
			{
				_abortSSO();
			}

			if (_flowRoutine != null)
			{
				StopCoroutine(_flowRoutine);
			}

			foreach (Transform child in _dialogsContainer.transform)
			{
				child.gameObject.SetActive(false);
			}

			if (_stopState != null)
			{
				_pubSub.Publish(CalmeFenChannels.NordadexSSO, _stopState);
				_stopState = null;
			}
		}

		/// <summary>
		/// Redraws the details once, then leaves the panel inactive until Show or LogIn activates
		/// it.
		/// </summary>
		public IEnumerator Init()
		{
			// Wait a frame so logging doesn't get spammed by screen scenes loading
			yield return null;

			RefreshDetailsUI();
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Returns true when the message was handled here.
		/// </summary>
		public bool HandleMessage(IGameMessage msg)
		{
			if (msg is CancelMsg)
			{
				CancelSSO();
				OnSSOCancelled();
				return true;
			}

			if (msg is ResetPasswordMsg)
			{
				// Uses the flow's current context; if there is none, ResetPassword ends at once.
				StartCoroutine(RunBackgroundTask(ResetPassword(_currentContext)));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Filled in by the dialogs and the search tasks; userID 0 means no account was found.
		/// </summary>
		public class NordadexSSOContext
		{
			public string userEmail;

			public string userLogin;

			public string userPassword;

			public int userID;

			public bool subscribeNewsletter;

			public NordadexSSOUI ssoService;
		}

		/// <summary>
		/// Invoked after a CancelMsg has been handled.
		/// </summary>
		public Action OnSSOCancelled;

		/// <summary>
		/// Set by the task coroutines and read by RunBackgroundTask and the flow's loops; null
		/// means no message.
		/// </summary>
		private string taskErrorMsg;
		private string taskSuccessMsg;

		public class ConnectNordadexStartMessage
		{
			public string signin_session_id;
			public string connect_path;
		}

		/// <summary>
		/// Flags are the strings "TRUE" or "FALSE", not booleans.
		/// </summary>
		public class ConnectNordadexStopMessage
		{
			public string signin_session_id;
			public string is_signin_complete;
			public string connect_path;
			public string last_error;
			public string reset_password;

			/// <summary>
			/// Takes the session id and path from the start message and sets both flags to "FALSE".
			/// </summary>
			public ConnectNordadexStopMessage(ConnectNordadexStartMessage start)
			{
				signin_session_id = start.signin_session_id;
				connect_path = start.connect_path;
				last_error = null;
				is_signin_complete = "FALSE";
				reset_password = "FALSE";
			}
		}

		public class CreateNordadexAccountMessage
		{
			public string signin_session_id;
			public string is_email_opt_in;
			public string signup_path;

			/// <summary>
			/// The stop message's connect path becomes the sign-up path; is_email_opt_in is set by
			/// the caller.
			/// </summary>
			public CreateNordadexAccountMessage(ConnectNordadexStopMessage stop)
			{
				signin_session_id = stop.signin_session_id;
				signup_path = stop.connect_path;
			}
		}

		/// <summary>
		/// Marker messages with no fields; HandleMessage tells them apart by type.
		/// </summary>
		public class CancelMsg : IGameMessage
		{
		}

		public class ResetPasswordMsg : IGameMessage
		{
		}
	}
}
