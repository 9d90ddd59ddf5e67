using System;
using TALTETRA;

/// <summary>
/// One request in flight: what was sent, whom to answer and its number in the log.
/// </summary>
public class RequestState
{
    public Query query;
    public Action<Request.ResponseStatus, string> callback;
    public int counter;
}
