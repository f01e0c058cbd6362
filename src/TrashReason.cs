/// <summary>
/// Why a card is trashed, such as install, damage, cost, access or expiry.
/// </summary>
public enum TrashReason
{
	None,
	CorpInstall,
	RunnerInstall,
	Damage,
	Cost,
	Access,
	IllegalHost,
	EventOrOpFinished,
	CorpTrashesResource,
	UniquenessViolation,
	CurrentExpired,
	LockdownExpired
}
