/// <summary>
/// The high-score banner's condition: shown when the last run set the high score.
/// </summary>
class CTACheckNewHighscore : CTACondition
{
	public CTACheckNewHighscore ()
	{
	}

	public bool CheckCondition ()
	{
		int lastScore = (int)SweetMeat.Session.info[SweetMeat.Session.SCORE_LAST_RUN];
		return lastScore > 0 && lastScore == SweetMeat.Player.HighScore;
	}
}
