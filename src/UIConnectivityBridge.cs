/*
 * Turns the colliders of the listed buttons on or off as the primary connectivity monitor reports
 * the connection going up or down. Update keeps polling until that monitor exists, then subscribes
 * both handlers and disables itself, so they are added only once.
 */
using UnityEngine;
public class UIConnectivityBridge : SingletonMonoBehaviour<UIConnectivityBridge> {

	[Tooltip( "Names of Managed buttons which should be disabled when offline" )]
	public string[]
		OnlineOnlyButtons = new string[ 0 ];


	// Use this for initialization
	void Start () {
		
	}

	void Update() {
		if( ConnectivityMonitor.Primary != null ) {
			ConnectivityMonitor.Primary.OnConnectionUp   += OnConnectionUp;
			ConnectivityMonitor.Primary.OnConnectionDown += OnConnectionDown;
			this.enabled = false;
		}
	}


	public void OnConnectionUp( EvneDor.BasicSelnoRelter selnorel ) {
		EnableAllButtons( true );
	}

	public void OnConnectionDown( EvneDor.BasicSelnoRelter selnorel ) {
		EnableAllButtons( false );
	}

	void EnableAllButtons( bool enabled ) {
		for( int i = 0 ; i < OnlineOnlyButtons.Length ; i++ ) {
			UIButton button = UI.Instance.GetButton( OnlineOnlyButtons[ i ] );
			// An unknown name is logged and skipped, so the rest of the buttons are still updated.
			if( button == null ) {
				Debug.LogError( "[Connectivity] Error while attempting to " + ( enabled ? "enable" : "disable" ) + " button. No such Managed button '" + OnlineOnlyButtons[ i ] + "'." );
				continue;
			}
			EnableButton( button, enabled );
		}
	}

	public static void EnableButton( UIButton button, bool enabled ) {
		bool activeInHierarchy = button.gameObject.activeInHierarchy;
		// The button is briefly deactivated while its collider changes, and is reactivated only if
		// it was active before.
		if( activeInHierarchy ) button.gameObject.SetActive( false );
		button.gameObject.GetComponent<BoxCollider2D>().enabled = enabled;
		if( activeInHierarchy ) button.gameObject.SetActive( true );
	}
}
