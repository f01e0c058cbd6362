/// <summary>
/// Run result; Undetermined is the zero default until success or failure is set.
/// </summary>
public enum RunSuccessState
{
	Undetermined,
	Unsuccessful,
	Successful
}
