/// <summary>
/// Startup choices: host in process or with an AI, connect, or AI-only matches.
/// </summary>
public enum StartupMode
{
	None,
	HostServerInProcess,
	HostServerWithCorpAI,
	HostServerWithRunnerAI,
	ConnectToLocalServer,
	ConnectToConfiguredServer,
	HeadToHeadAis,
	ObserverOnlyAis
}
