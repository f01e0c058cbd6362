/// <summary>
/// Zones a card instance can occupy for each side, including play, score, exile, set-aside and
/// hosted zones; None is the zero default.
/// </summary>
public enum CardInstanceZoneType
{
	None,
	CorpId,
	HQ,
	RnD,
	Archives,
	CorpInstalled,
	RunnerId,
	Grip,
	Stack,
	Heap,
	Rig,
	EventOpPlayZone,
	CorpScorePile,
	RunnerScorePile,
	CorpExile,
	RunnerExile,
	HostedConditionCounter,
	ColdStorage,
	SetAside,
	NonInstalledHosted
}
