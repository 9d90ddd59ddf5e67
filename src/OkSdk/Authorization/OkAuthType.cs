namespace OkSdk.Authorization
{
    /// <summary>
    /// How the OK plugin may sign the player in; passed to it by name.
    /// </summary>
    public enum OkAuthType
    {
        ANY
    }
}
