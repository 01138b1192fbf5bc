/*
 * HTTP status classes Information to ServerError numbered 1 to 5, plus None at 0 and Unknown at 6.
 */
namespace Rebex.Net
{
	internal enum HttpStatusGroup
	{
		None = 0,
		Information = 1,
		Success = 2,
		Redirect = 3,
		ClientError = 4,
		ServerError = 5,
		Unknown = 6
	}
}
