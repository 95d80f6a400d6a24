/// <summary>
/// The death card banner's condition: shown once a run's death screenshot has been taken, until the
/// share reward has been paid for it. The screenshot saved at the end of each run gets a new file
/// name, so a new death brings the banner back.
/// </summary>
class CTACheckDeathToShare : CTACondition
{
	private static string rewardedScreenshot;

	public CTACheckDeathToShare ()
	{
		// Removed first so that the banners created at each menu keep one handler.
		SweetMeat.Backend.successfulShareRewardRequestListeners -= ShareRewarded;
		SweetMeat.Backend.successfulShareRewardRequestListeners += ShareRewarded;
	}

	public bool CheckCondition ()
	{
		return ReplayRecorder.Texture != null && ReplayRecorder.lastFilename != rewardedScreenshot;
	}

	private static void ShareRewarded (int reward)
	{
		rewardedScreenshot = ReplayRecorder.lastFilename;
	}
}
