/// <summary>
/// The rate banner's condition: shown until the player has rated the game.
/// </summary>
class CTACheckGameNotRated : CTACondition
{
	public CTACheckGameNotRated ()
	{
	}

	public bool CheckCondition ()
	{
		return !SweetMeat.Player.GameRated;
	}
}
