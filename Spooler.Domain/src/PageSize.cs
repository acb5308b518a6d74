namespace Spooler.Domain;

/// <summary>
/// The same member set as the spooler API's page size, kept here so the domain does not depend on the API.
/// </summary>
public enum PageSize
{
	Unset,
	A0, A1, A2, A3, A4, A5, A6, A7, A8, A9, A10,
	B0, B1, B2, B3, B4, B5, B6, B7, B8, B9, B10,
	C0, C1, C2, C3, C4, C5, C6, C7, C8, C9, C10,
	Letter,
	Legal,
	JuniorLegal,
	Ledger,
	Tabloid,
	GovernmentLetter,
	GovernmentLegal
}
