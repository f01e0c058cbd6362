/// <summary>
/// Actions a player can take, from click actions and runs through access choices and trigger
/// selection to automatic pump and break.
/// </summary>
public enum PlayerActionType
{
	None,
	ClickToDraw,
	ClickForCredit,
	PlayEventOrOp,
	Advance,
	Purge,
	TagTrash,
	InstallRunner,
	InstallCorp,
	Run,
	ShakeTag,
	PassPriority,
	PassPrevention,
	Activate,
	Rez,
	Score,
	BasicAccessTrash,
	StealAccessedCard,
	ReturnAccessedCard,
	SelectTrigger,
	Wish,
	AutoPump,
	AutoBreak,
	AutoPumpAndBreak
}
