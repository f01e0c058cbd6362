/// <summary>
/// What a player is being waited on, from mulligans and psi to targets, accesses and actions.
/// </summary>
public enum WaitReason
{
	Mulligan,
	Psi,
	Trace,
	EffectChoice,
	PreventionWindow,
	TimingWindow,
	ReactionWindow,
	NestedCostDecision,
	PayNestedCost,
	PickTargets,
	JackOut,
	ChooseAccess,
	AccessAction,
	Click,
	Discard,
	InstallTrash,
	PayCosts,
	RTA_OLD,
	RTA_NEW,
	Search,
	WaitForAction
}
