// Stand-in for the Facebook app's native sign-in, which answers the game's object by name as the native plug-in's
// UnitySendMessage does: "LoginToFacebookWithAuthToken" with "<userid>:<accesstoken>" when the person signs in,
// "CancelFacebookLogin" when they cancel. The person's choice comes from the host's input (the `facebook` command).
using System;
using UnityEngine;

public static class FacebookSignIn
{
	// The object of the game that the plug-in answers
	public static string Receiver = "FacebookLoginManager";

	public static void SignIn(string lUserId)
	{
		Answer("LoginToFacebookWithAuthToken", lUserId + ":" + Guid.NewGuid().ToString("N"));
	}

	public static void Cancel()
	{
		Answer("CancelFacebookLogin", 0);
	}

	private static void Answer(string lMethod, object lValue)
	{
		GameObject receiver = GameObject.Find(Receiver);
		if (receiver == null)
		{
			Debug.Log("[Facebook] No object " + Receiver + " to answer");
			return;
		}
		receiver.SendMessage(lMethod, lValue);
	}
}
