/*
 * Copies a saved PlayerPrefs string into the sibling TMP_InputField, then shows or hides an
 * optional object depending on whether the trimmed text is non-empty. Each instance refreshes
 * itself in OnEnable. The static RefeshAll refreshes many instances at once, and each one can be
 * filtered by an optional list of keys.
 */
using UnityEngine;
using UnityEngine.Assertions;
using TMPro;

[RequireComponent(typeof(TMP_InputField))]
public class AutoFillInputField : MonoBehaviour {

	[SerializeField]
	private string PlayerPrefKey;

	[SerializeField]
	private GameObject activeWhenFilled;

	/// <summary>
	/// When set, activeWhenFilled is toggled only by the refresh that comes from OnEnable; later
	/// refreshes still update the text.
	/// </summary>
	[SerializeField]
	private bool m_activeWhenFilledOnlyOnEnable;

	public static void RefeshAll( bool activeOnly, params string[] playerPrefKeys ) {
		if ( activeOnly ) {
			// FindObjectsOfType finds only active loaded objects, while the else branch uses
			// Resources.FindObjectsOfTypeAll, which also includes inactive ones.
			AutoFillInputField[]	afiField = GameObject.FindObjectsOfType( typeof( AutoFillInputField ) ) as AutoFillInputField[];
			int						ii = afiField != null ? afiField.Length : 0;
			for ( int i = 0 ; i < ii ; i++ ) {
				AutoFillInputField	afiCurr = afiField[i];
				if ( afiCurr == null ) {
					continue;
				}
				afiCurr.Refesh( playerPrefKeys );
			}
		} else {
			AutoFillInputField[]	afiField = Resources.FindObjectsOfTypeAll( typeof( AutoFillInputField ) ) as AutoFillInputField[];
			int						ii = afiField != null ? afiField.Length : 0;
			for ( int i = 0 ; i < ii ; i++ ) {
				AutoFillInputField	afiCurr = afiField[i];
				if ( afiCurr == null ) {
					continue;
				}
				afiCurr.Refesh( playerPrefKeys );
			}
		}
	}

	private void OnEnable() {
		Refesh( true );
	}

	public void Refesh( params string[] playerPrefKeys ) {
		Refesh( false, playerPrefKeys );
	}

	public void Refesh( bool fromEnable = false, params string[] playerPrefKeys ) {
		// The filter passes when this instance has a non-empty key and either no keys were given
		// or one of them equals it; e.g. keys {"a","b"} refresh only instances keyed "a" or "b".
		if ( !_CanGetPlayerPrefKey( PlayerPrefKey, playerPrefKeys ) ) {
			return;
		}

		TMP_InputField	inputField = GetComponent<TMP_InputField>();
		if ( PlayerPrefKey != null ) {
			inputField.text = PlayerPrefs.GetString( PlayerPrefKey, "" );
		}

		if ( activeWhenFilled != null ) {
			if ( fromEnable || !m_activeWhenFilledOnlyOnEnable ) {
				activeWhenFilled.SetActive( inputField.text.Trim().Length > 0 );
			}
		}
	}
		
	private bool _CanGetPlayerPrefKey( string playerPrefKey, params string[] playerPrefKeys ) {
		if ( string.IsNullOrEmpty( playerPrefKey ) ) {
			return ( false );
		}
		int	ii = playerPrefKeys != null ? playerPrefKeys.Length : 0;
		if ( ii == 0 ) {
			return ( true );
		}
		for ( int i = 0 ; i < ii ; i++ ) {
			if ( playerPrefKeys[i] == playerPrefKey ) {
				return ( true );
			}
		}
		return ( false );
	}
}
