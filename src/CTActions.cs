/*
 * Defines call-to-action behaviours in two kinds: actions whose Activate triggers a game step,
 * such as opening the mystery box, sharing on Twitter or logging in, and conditions whose
 * CheckCondition returns a yes/no test. None of the actions use their data argument. The
 * conditions read shared static state from SweetMeat's Player, Game, Backend and Session, and from
 * PlayerPrefs. They keep no state of their own, so each call reflects the values at that moment.
 */
using SweetMeat;
using UnityEngine;
class CTAMysteryBox: CTAAction
{
	public CTAMysteryBox ()
	{
	}

	/// <summary>
	/// The as-cast yields null when the current controller is not a PlaySceneController, and the
	/// call then throws, so this action only works while the play scene is current.
	/// </summary>
	public void Activate ( string data )
	{
		( SweetMeat.Scenes.CurrentController as PlaySceneController).GoToMysteryBox ();
	}
}
class CTAShareHashtag: CTAAction
{
	public CTAShareHashtag ()
	{
	}

	public void Activate ( string data )
	{
		// The session's share hashtag is filled into the "threat" tweet template, and the result
		// is shared as the tweet text.
		SweetMeat.Sharer.ShareTextOnTwitter ( SweetMeat.I18N.Tweets.Format ( "threat", SweetMeat.Session.info [ Session.SHARE_HASHTAG ] ) );
	}
}
class CTAShareTweet: CTAAction
{
	public CTAShareTweet ()
	{
	}

	public void Activate ( string data )
	{
		Debug.LogWarning ( "CTAShareTweet not implemented" );
	}
}
class CTALogin: CTAAction
{
	public CTALogin ()
	{
	}

	public void Activate ( string data )
	{
		SweetMeat.Backend.LoginWithTwitter ();
	}
}
class CTATrue: CTACondition
{
	public CTATrue ()
	{
	}

	public bool CheckCondition ()
	{
		return true;
	}
}
class CTAFalse: CTACondition
{
	public CTAFalse ()
	{
	}

	public bool CheckCondition ()
	{
		return  false;
	}
}
class CTACheckClaimCoinBox : CTACondition
{
	public CTACheckClaimCoinBox ()
	{
	}

	public bool CheckCondition ()
	{
		// This is true once UTC now reaches NextRewardTime. CTACheckTimeToClaimNextCoinBox tests
		// the opposite comparison, so at any one instant exactly one of the two holds.
		return  System.DateTime.UtcNow.CompareTo ( SweetMeat.Player.NextRewardTime ) >= 0;
	}
}
class CTACheckTimeToClaimNextCoinBox : CTACondition
{
	public CTACheckTimeToClaimNextCoinBox ()
	{
	}

	public bool CheckCondition ()
	{
		return System.DateTime.UtcNow.CompareTo ( SweetMeat.Player.NextRewardTime ) < 0;
	}
}
class CTACheckFirstLogin : CTACondition
{
	public CTACheckFirstLogin ()
	{
	}

	public bool CheckCondition ()
	{
		// This counts as a first login until a "customID" key is stored in PlayerPrefs.
		return ! PlayerPrefs.HasKey ( "customID" );
	}
}
class CTACheckMysteryBox : CTACondition
{
	public CTACheckMysteryBox ()
	{
	}

	public bool CheckCondition ()
	{
		// Both enough coins and a locked character are needed. For example, 40 coins against a
		// cost of 50 fails here but passes CTACheckCoinsToNextMysteryBox, as long as the handler
		// is set.
		return SweetMeat.Player.TweetCoins >= SweetMeat.Game.MysteryBoxCost && ( string ) SweetMeat.Session.info [ Session.RANDOM_LOCKED_CHARACTER_HANDLER ] != string.Empty;
	}
}
class CTACheckCoinsToNextMysteryBox : CTACondition
{
	public CTACheckCoinsToNextMysteryBox ()
	{
	}

	public bool CheckCondition ()
	{
		return SweetMeat.Player.TweetCoins < SweetMeat.Game.MysteryBoxCost && ( string ) SweetMeat.Session.info [ Session.RANDOM_LOCKED_CHARACTER_HANDLER ] != string.Empty;
	}
}
class CTACheckRewardedAdVideo : CTACondition
{
	public CTACheckRewardedAdVideo ()
	{
	}

	public bool CheckCondition ()
	{
		return SweetMeat.Backend.IsRewardedVideoReady ();
	}
}
class CTACheckDailyMissionProgress : CTACondition
{
	public CTACheckDailyMissionProgress ()
	{
	}

	public bool CheckCondition ()
	{
		return SweetMeat.Player.DailyMissionProgress > 0 && ! SweetMeat.Player.CurrentDailyMission.Completed;
	}
}
class CTACheckLockedCharacter : CTACondition
{
	public CTACheckLockedCharacter ()
	{
	}

	public bool CheckCondition ()
	{
		// The session value must be a string for the cast to work. A null value compares unequal
		// to string.Empty, so it counts as present.
		return ( string ) SweetMeat.Session.info [ Session.RANDOM_LOCKED_CHARACTER_HANDLER ] != string.Empty;
	}
}
class CTACheckEnvironmentLocked : CTACondition
{
	public CTACheckEnvironmentLocked ()
	{
	}

	public bool CheckCondition ()
	{
		return ( string ) SweetMeat.Session.info [ Session.LOCKED_ENVIRONMENT_NAME ] != string.Empty;
	}
}
class CTACheckKilledBy : CTACondition
{
	public CTACheckKilledBy ()
	{
	}

	public bool CheckCondition ()
	{
		return ( string ) SweetMeat.Session.info [ Session.KILLED_BY_HANDLER ] != string.Empty;
	}
}
class CTACheckDefeated : CTACondition
{
	public CTACheckDefeated ()
	{
	}

	public bool CheckCondition ()
	{
		return ( string ) SweetMeat.Session.info [ Session.DEFEATED_HANDLER ] != string.Empty;
	}
}
