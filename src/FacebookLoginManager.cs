/*
 * Connects a player's Facebook identity to the game's backend. Login stores the request relter,
 * LoginToFacebookWithAuthToken sends a ConnectFacebook request through it, and
 * CompleteFacebookLogin saves the user id and display name to PlayerPrefs, keeps the user id and
 * returned token in fields, then raises FacebookLoginComplete once AnonymousIdentifierManager has
 * been updated. CancelFacebookLogin clears those fields and raises FacebookLoginCancelled instead.
 * Both paths hide the UI wait panel. The first started instance becomes Singleton and survives
 * scene loads, and a coroutine downloads a profile picture into a UI texture.
 */
using UnityEngine;
using System.Collections;
using EvneDor;
using EvneDor.Facebook.SignIn;

public class FacebookLoginManager : MonoBehaviour
{
    public static FacebookLoginManager Singleton { get; private set; }
    public string facebookAppId = string.Empty;
    [System.NonSerialized]
    public string facebookConnectedUserId = string.Empty;
    [System.NonSerialized]
    public string facebookConnectedAuthToken = string.Empty;

    public string selnorelFacebookLoginUrl = "http://login.example:5000";
    public delegate void FacebookLoginCancelledHandler();
    public event FacebookLoginCancelledHandler FacebookLoginCancelled;
    public delegate void FacebookLoginCompleteHandler(ConnectFacebook request);
    public event FacebookLoginCompleteHandler FacebookLoginComplete;

    private EvneDor.BasicSelnoRelter _selnorel;
    private Texture2D m_StaticTempTexture;
    private Texture2D m_LoadedProfilePic;
    private UI.WaitBackButtonPressedDelegate cancelButtonCallback;

    void Awake()
    {
        // These assignments replace the string.Empty initializers, so both fields are null until a
        // login succeeds; IsLoggedIn treats null and empty alike.
        facebookConnectedUserId = null;
        facebookConnectedAuthToken = null;
    }


    void Start()
    {
        // Only the first instance to start becomes Singleton; later instances keep running but are
        // not reachable through it.
        if (Singleton == null)
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        Debug.Log("Facebook not enabled on BUILD_CHINA builds.");
    }


    public bool IsLoggedIn()
    {
        return !string.IsNullOrEmpty(facebookConnectedAuthToken);
    }

    public bool HasFacebookAccount()
    {
        // Reads the id saved by CompleteFacebookLogin. A missing key yields null, and the stored
        // value "none" also counts as no account.
        var userId = PlayerPrefs.GetString("FacebookUserId", null);
        return (!string.IsNullOrEmpty(userId) && userId != "none");
    }

    public void Login(EvneDor.BasicSelnoRelter selnorel)
    {
        // This only stores the relter. Both login methods send through it, so this must be called
        // before either of them.
        _selnorel = selnorel;
       Debug.Log("Login - Method disabled on BUILD_CHINA builds as it accessess deleted Facebook Classes.");
    }

    public void RestoreFacebookSession(EvneDor.AuthenticatedSelnoRelter selnorel, System.Action<ConnectFacebook> callback)
    {
        Debug.Log("RestoreFacebookSession - Method disabled on BUILD_CHINA builds as it accesses deleted Facebook Classes.");
        // Reports that no session was restored by passing null, and does so before returning.
        callback(null);
    }

    public void DisconnectFacebook(EvneDor.AuthenticatedSelnoRelter selnorel, System.Action<bool> callback)
    {
        Debug.Log("DisconnectFacebook - Method disabled on BUILD_CHINA builds as it accessess deleted Facebook Classes.");
    }

    // Info is formatted as <userid>:<accesstoken>
    public void LoginToFacebookWithAuthToken(string info)
    {
        // For "123:abc" this gives user id "123" and token "abc". Input without a colon leaves
        // split with one element, so split[1] throws IndexOutOfRangeException.
        var split = info.Split(':');
        string facebookUserId = split[0];
        string accesToken = split[1];
        LoginToFacebookWithAuthToken(facebookUserId, accesToken);
    }

    public void LoginToFacebookWithAuthToken(string facebookUserId, string facebookAccessToken)
    {
        ConnectFacebook connectFacebook = new ConnectFacebook(facebookUserId, facebookAccessToken);
        // The completion callback receives the request as its base type and casts it back to
        // ConnectFacebook.
        connectFacebook.selnorelRequestCompleteCallback = (req) => {
            CompleteFacebookLogin((ConnectFacebook)req);   
        };
        _selnorel.Send(connectFacebook);
    }

    private void LoginToFacebookWithUserIdOnly(string facebookUserId)
    {
        ConnectFacebook connectFacebook = new ConnectFacebook(facebookUserId);
        connectFacebook.selnorelRequestCompleteCallback = (req) => {
            // The error is only logged. CompleteFacebookLogin still runs and decides success from
            // the response type.
            if(req.selnorelError != null) {
                Debug.LogError(req.selnorelError.message);
            }
            Debug.Log("[Facebook] Completing facebook login.");
            CompleteFacebookLogin(connectFacebook);
        };
        _selnorel.Send(connectFacebook);
    }

    protected void CompleteFacebookLogin(ConnectFacebook connectFacebook)
    {
        // The is test already rejects null on its own. PlayerPrefs and the connected fields change
        // only on success; a failed request leaves any earlier values in place.
        if (connectFacebook.selnorelResponse != null && connectFacebook.selnorelResponse is ConnectFacebookResponse)
        {
            Debug.Log("[Facebook] Success, storing facebook details in PlayerPrefs");
            PlayerPrefs.SetString("FacebookUserId", connectFacebook.UserId);
            PlayerPrefs.SetString("FacebookName", ((ConnectFacebookResponse)connectFacebook.selnorelResponse).DisplayName);
            PlayerPrefs.Save();
            Debug.Log("[Facebook] PlayerPrefs saved.");
            

            facebookConnectedUserId = connectFacebook.UserId; 
            facebookConnectedAuthToken = ((ConnectFacebookResponse)connectFacebook.selnorelResponse).NewAccessToken;
        }
        Debug.Log("[Facebook] Updating IdentifierManager");
        ConnectFacebookResponse connectFacebookResponse = connectFacebook.selnorelResponse as ConnectFacebookResponse;
        // Runs on both success and failure, passing null as the existing identifier when there is
        // no ConnectFacebookResponse. The completion event fires only inside this callback, after
        // the identifier update has finished.
        AnonymousIdentifierManager.OnSocialNetworkLogin(connectFacebookResponse != null ? connectFacebookResponse.ExistingIdentifier : null, () =>
        {
            // Listeners receive the request itself and must check selnorelResponse to tell success
            // from failure.
            if (FacebookLoginComplete != null)
            {
                Debug.Log("[Facebook] Invoking FacebookLoginComplete delegate");
                FacebookLoginComplete(connectFacebook); // Boom! We're done with the login flow.
            }
            else
            {
                Debug.LogWarning("[Facebook] No callback assigned to FacebookLoginComplete delegate.");
            }

            // Cancel the loading screen
            SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
        });

    }

    public void CancelFacebookLogin(int unused)
    {
        // Clearing the token makes IsLoggedIn return false. Any id already saved in PlayerPrefs
        // stays, so HasFacebookAccount is unaffected.
        facebookConnectedAuthToken = null;
        facebookConnectedUserId = null;

        if (FacebookLoginCancelled != null)
        {
            FacebookLoginCancelled();
        }

            SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
    }


    void Update()
    {

    }


    /// <summary>
    /// Coroutine, to be run with StartCoroutine. A null url ends it at once without calling
    /// OnProfilePictureReady. A download error is logged and also skips the callback, and the WWW
    /// is disposed after either download outcome.
    /// </summary>
    public IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, System.Action OnProfilePictureReady = null)
    {
        if (url == null)
        {
            yield break;
        }

        WWW getImageWWW = new WWW(url);
        yield return getImageWWW;

        if (!string.IsNullOrEmpty(getImageWWW.error))
        {
            MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error);
        } 
        else
        {
            // The downloaded texture supplies only the width and height, and it is destroyed once
            // the image has been copied.
            m_StaticTempTexture = getImageWWW.textureNonReadable;
            m_StaticTempTexture.name = "www_image_" + url;
            // RGB565 without mipmaps stores 2 bytes per pixel and has no alpha channel, so a 100
            // by 100 picture takes 20000 bytes.
            m_LoadedProfilePic = new Texture2D(m_StaticTempTexture.width, m_StaticTempTexture.height, TextureFormat.RGB565, false);
            // Each yield null resumes on the next frame, so allocating, filling and destroying the
            // textures happen on separate frames.
            yield return null;
            m_LoadedProfilePic.name = "ProfilePic_" + url;
            // Fills the RGB565 texture with the downloaded image before it is shown on the
            // UITexture.
            getImageWWW.LoadImageIntoTexture(m_LoadedProfilePic);
            texture.mainTexture = m_LoadedProfilePic;
            yield return null;
            DestroyImmediate(m_StaticTempTexture);
            if (OnProfilePictureReady != null)
            {
                OnProfilePictureReady();
            }
        }

        getImageWWW.Dispose();
        getImageWWW = null;
    }


}
