using UnityEngine;
using UnityEngine.Events;

public class DebugManager : OpenGlRenderer<DebugManager> {
	//Properties
	public bool AllowDebug { get; set; }
	/// <summary>
	/// Exposed as a C# event over a UnityEvent, so code subscribers and subscribers set in the
	/// inspector share one list.
	/// </summary>
	public event UnityAction<bool> EnableDebugMenuChanged {
		add { enableDebugMenuChanged.AddListener(value); }
		remove { enableDebugMenuChanged.RemoveListener(value); }
	}
	public bool EnableDebugMenu { get; private set; }
	public event UnityAction LodModeChanged {
		add { lodModeChanged.AddListener(value); }
		remove { lodModeChanged.RemoveListener(value); }
	}
	public BoatLodMode LodMode { get; private set; }


	UnityEventBool enableDebugMenuChanged = new UnityEventBool();
	[SerializeField] UnityEvent lodModeChanged = new UnityEvent();


	/// <summary>
	/// Renders the GL. We use this instead of @base in order to have our own
	/// events.
	/// </summary>
	public void OnPostRenderDebug() {
		// GL drawing from the base class runs only while debug is allowed.
		if ( AllowDebug ) {
			OnPostRenderGl();
		}
	}
	


	/// <summary>
	/// Enables the debug menu.
	/// </summary>
	public void SetEnableDebugMenu( bool enable ) {
		// The event fires only on a real change, so repeated calls with the same value do nothing.
		if ( enable != EnableDebugMenu ) {
			EnableDebugMenu = enable;

			enableDebugMenuChanged.Invoke( enable );
		}
	}
	
	/// <summary>
	/// Sets the lod mode.
	/// </summary>
	public void SetupLodMode( BoatLodMode mode ) {
        // Listeners are told only when the mode actually changes; they read the new value from
        // LodMode.
        if (mode != LodMode) {
            LodMode = mode;
            lodModeChanged.Invoke();
        }
    }
}
