/// <summary>
/// Three authentication stages numbered 0 to 2; Initial is the default.
/// </summary>
internal enum AuthStage
{
	Initial,
	Negotiating,
	Authenticated
}
