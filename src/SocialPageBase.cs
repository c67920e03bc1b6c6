/*
 * Base behaviour for a social page that switches between a connected and a not-connected view,
 * depending on whether a username has been entered. On enable it hides the error label and drag
 * control, then picks a view; with a username it shows the loading indicator and calls the
 * overridable OnConnected. The connect button opens the username entry menu when the network is
 * reachable, and a successful callback also leads to OnConnected. Disabling destroys the grid's
 * children, so the list starts empty on the next enable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialPageBase : MonoBehaviour
{
    [Header("-= Online/Offline =-")]
    [SerializeField]
    protected GameObject m_Connected;
    [SerializeField]
    protected GameObject m_NotConnected;
    [SerializeField]
    protected GameObject m_LoadingIndicator;
    [SerializeField]
    protected UILabel m_ErrorLabel;

    [Header("-= Scrolling List List =-")]
    [SerializeField]
    protected GameObject m_ListTemplate;
    [SerializeField]
    protected FFGrid m_FFGrid;
    [SerializeField]
    protected UITable m_ItemTable;
    [SerializeField]
    protected GameObject m_DragControll;

    public virtual void OnEnable()
    {
        if (m_ErrorLabel != null)
        {
            m_ErrorLabel.gameObject.SetActive(false);
        }
        // Unlike the error label, m_DragControll is not null-checked, so it must be assigned.
        m_DragControll.SetActive(false);
        _SetupMenu();
    }

    public virtual void OnDisable()
    {
        if (m_FFGrid != null)
        {
            Generic.DestroyChildren(m_FFGrid.transform);
        }
    }

    /// <summary>
    /// Hides the loading indicator so the error shows in its place; either field may be left unset.
    /// </summary>
    protected void _DisplayError(string lError)
    {
        if (m_LoadingIndicator != null)
        {
            m_LoadingIndicator.SetActive(false);
        }
        if (m_ErrorLabel != null)
        {
            m_ErrorLabel.gameObject.SetActive(true);
            m_ErrorLabel.text = lError;
        }
    }

    protected virtual void _SetupMenu()
    {
        // In this class, nothing but _DisplayError hides the loading indicator once OnConnected
        // has run.
        if (!_LoggedIn())
        {
            m_Connected.SetActive(false);
            m_NotConnected.SetActive(true);
            if (m_LoadingIndicator != null)
            {
                m_LoadingIndicator.SetActive(false);
            }
        }
        else
        {
            m_Connected.SetActive(true);
            m_NotConnected.SetActive(false);
            if (m_LoadingIndicator != null)
            {
                m_LoadingIndicator.SetActive(true);
            }
            OnConnected();
        }
    }

    private bool _LoggedIn()
    {
        // A null or empty username counts as logged out.
        return !String.IsNullOrEmpty(UsernameEntryPage.Instance.Username);
    }

    public void ConnectPressed()
    {
        // Any reachability other than NotReachable, such as carrier data, lets the menu open.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            UsernameEntryPage.Instance.SetConfirmSoundType(UsernameEntryPage.SoundType.Regular);
            UsernameEntryPage.Instance.ShowMenu(_ChinaLoginCallback);
        }
        else
        {
            Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title),
                                                     LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity));
        }
    }

    private void _ChinaLoginCallback(bool lSuccess)
    {
        // The username is checked again, so a success flag without a username does not call
        // OnConnected.
        if (lSuccess && !String.IsNullOrEmpty(UsernameEntryPage.Instance.Username))
        {
            OnConnected();
        }
    }

    private void _FacebookCallback(EvneDor.SelnoRelRequest lConnectFacebookRequest)
    {
        // A null error counts as success, but OnConnected runs only if the Facebook login manager
        // also reports being logged in.
        if (lConnectFacebookRequest.selnorelError == null)
        {
            if (FacebookLoginManager.Singleton.IsLoggedIn())
            {
                OnConnected();
            }
        }
        else
        {
            Debug.LogError("FacebookLoginError: " + lConnectFacebookRequest.selnorelError.message);
        }
    }

    /// <summary>
    /// The base version only swaps the two views and leaves the loading indicator as it is.
    /// </summary>
    protected virtual void OnConnected()
    {
        m_NotConnected.SetActive(false);
        m_Connected.SetActive(true);
    }
}
