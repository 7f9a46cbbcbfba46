namespace telvivik.fluffyfall.luckyspin
{
	/// <summary>
	/// A prize of the wheel, the lucky cards, the calendar or a challenge. A gold prize's number is
	/// its gold amount, and other amounts are cast in unnamed; the negative values are not gold.
	/// </summary>
	public enum SpinReward
	{
		error = -1,
		/// <summary>
		/// The wheel's one prize that is not gold: a free gatcha.
		/// </summary>
		SecondGatcha = -2,
		g20 = 20,
		g50 = 50,
		g100 = 100
	}
}
