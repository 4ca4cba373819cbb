/// <summary>
/// Outcome of a purchase, with None as the zero default.
/// </summary>
public enum PurchaseProcessResult
{
	None,
	Success,
	Cancel,
	Failure,
	StoreFailure,
	VerifFailure,
}
