/// <summary>
/// The high-score banner's condition: shown when the last run raised the high score.
/// </summary>
class CTACheckNewHighscore : CTACondition
{
	private static bool raised;

	public CTACheckNewHighscore ()
	{
		// Removed first so that the banners created at each menu keep one handler.
		SweetMeat.Player.updatedHighScore -= HighScoreUpdated;
		SweetMeat.Player.updatedHighScore += HighScoreUpdated;
	}

	public bool CheckCondition ()
	{
		return raised && (int)SweetMeat.Session.info[SweetMeat.Session.SCORE_LAST_RUN] == SweetMeat.Player.HighScore;
	}

	/// <summary>
	/// A run's score is pushed while the run is still on; the high score loaded at sign-in, which
	/// ties it, comes later. A run below the high score does not update it at all.
	/// </summary>
	private static void HighScoreUpdated (int difference, int highScore)
	{
		if (SweetMeat.Session.isRunning) {
			raised = difference > 0;
		}
	}
}
