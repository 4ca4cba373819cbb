/*
 * Sets up the Firebase app once at startup and, on request, subscribes to push-notification token
 * and message events. OnAwake starts an asynchronous dependency check whose callback stores the
 * default app and raises a checked flag. Registration coroutines wait on that flag, then stop if
 * no app was stored. Received tokens go to GameManager, and outside production also to the
 * clipboard.
 */
using Firebase;
using Firebase.Messaging;
using System.Collections;
using UnityEngine;


public class FirebaseManager : Singleton<FirebaseManager> 
{
	public bool IsReady
	{
		get
		{
			return m_app != null;
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		m_app = null;
		// The continuation sets the checked flag on both outcomes, so waiting coroutines always
		// resume; only the available case stores an app, which is what makes IsReady true.
		FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith((task) =>
		{
			var dependencyStatus = task.Result;

			if (dependencyStatus == DependencyStatus.Available)
			{
				m_app = FirebaseApp.DefaultInstance;
				m_hasDepenciesBeenChecked = true;
			}
			else
			{
				Debug.LogErrorFormat("Could not resolve all Firebase dependencies: {0}".ColorTo("d8150a"), dependencyStatus);
				m_hasDepenciesBeenChecked = true;
			}
		});
	}

	public void OnDestroy()
	{
		FirebaseMessaging.TokenReceived -= _OnTokenReceived;
		FirebaseMessaging.MessageReceived -= _OnMessageReceived;
		// Clearing the flag makes any coroutine started afterwards wait again at its WaitUntil.
		m_hasDepenciesBeenChecked = false;
	}

	public void RegisterForPushNotifications(float delayS = 0f)
	{
		Debug.LogFormat("Registering for push notification in {0} secs.".ColorTo("f2ad24"), delayS);

		// Stopping the previous coroutine means a repeated call restarts the delay instead of
		// running two registrations at once.
		if (m_registerForPushNotifCoroutine != null)
		{
			StopCoroutine(m_registerForPushNotifCoroutine);
			m_registerForPushNotifCoroutine = null;
		}

		m_registerForPushNotifCoroutine = StartCoroutine(RegisterForPushNotificationsEnumerator(delayS));
	}

	public IEnumerator RegisterForPushNotificationsEnumerator(float delayS)
	{
		if (delayS > 0)
		{
			yield return new WaitForSeconds(delayS);
		}

		// Runs even with a zero delay, since the dependency check may still be pending.
		yield return new WaitUntil(() =>
		{
			return m_hasDepenciesBeenChecked;
		});
		
		if (!IsReady)
		{
			Debug.LogErrorFormat("Registration failure as Firebase app is not properly set".ColorTo("d8150a"));
			yield break;
		}

		FirebaseMessaging.TokenReceived += _OnTokenReceived;
		FirebaseMessaging.MessageReceived += _OnMessageReceived;

		FirebaseMessaging.RequestPermissionAsync();
	}

	#region private methods
	private void _OnTokenReceived(object sender, TokenReceivedEventArgs token)
	{
		// A null or empty token only logs a warning and is not forwarded.
		if (token != null && !string.IsNullOrEmpty(token.Token))
		{
			Debug.LogFormat("Received Registration Token : {0} (copied to clipboard), registering on GameSparks".ColorTo("7a92ff"), token.Token);
			if (!GameManager.IsProduction)
			{
				UniClipboard.SetText(token.Token);
			}
			
			if (GameManager.Instance != null)
			{
				GameManager.Instance.OnPuskTokenReceived(token.Token);
			}
		}
		else
		{
			Debug.LogWarning("Failed to load registration token".ColorTo("f2ad24"));
		}
	}

	private void _OnMessageReceived(object sender, MessageReceivedEventArgs e)
	{
		if (e != null && e.Message != null)
		{
			Debug.LogFormat("Received a new message {0} from : {1}".ColorTo("7a92ff"), e.Message.MessageId, e.Message.From);
		}
	}
	#endregion
	private FirebaseApp m_app;
	private bool m_hasDepenciesBeenChecked;
	private Coroutine m_registerForPushNotifCoroutine;
}
