/*
 * Asynchronously checks a username and password, resolving to a bool.
 */
using System.Threading.Tasks;

internal delegate Task<bool> CredentialValidator(string username, string password);
