namespace quarefen.talvetia.commons {

	/// <summary>
	/// The application's top-level states; ApplicationManager runs the State_EnterState,
	/// State_Update and State_ExitState handler of each by name.
	/// </summary>
	public enum ApplicationState {
		Startup,
		Splash,
		FTUE,
		Loading,
		Main,
		Gatcha,
		Game
	}
}
