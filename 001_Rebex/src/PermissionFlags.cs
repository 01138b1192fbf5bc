/// <summary>
/// Permission bits, where All (1575) is 1+2+4+32+512+1024, the sum of every other member.
/// </summary>
[System.Flags]
internal enum PermissionFlags : int {
    Read = 1,
    Write = 2,
    Execute = 4,
    Delete = 32,
    Share = 512,
    Admin = 1024,
    All = 1575,
}
