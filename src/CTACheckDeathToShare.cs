/// <summary>
/// The death card banner's condition: shown once a run's death screenshot has been taken.
/// </summary>
class CTACheckDeathToShare : CTACondition
{
	public CTACheckDeathToShare ()
	{
	}

	public bool CheckCondition ()
	{
		return ReplayRecorder.Texture != null;
	}
}
