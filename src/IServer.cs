using System;
using TALTETRA;

/// <summary>
/// The game's server connection as Main holds it; requests pick the server and social type before
/// each send.
/// </summary>
public interface IServer
{
    void SendRequest(Query query, Action<Request.ResponseStatus, string> callback);

    void SetServerType(ServerType type);

    void SetSocialType(SocialType type);
}
