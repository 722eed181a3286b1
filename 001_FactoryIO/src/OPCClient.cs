/*
 * Base for OPC clients: subclasses supply blocking Connect, Disconnect, Browse and UpdateIO, and
 * the async wrappers run them on the thread pool through UniTask so that callers can await them
 * without blocking. Subclasses set Connected and callers read it to tell whether a session is
 * open; WriteLog prints only while DebugLog is on.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

public abstract class OPCClient
{
    public bool DebugLog { get; protected set; } = false;
    public virtual bool Connected { get; protected set; } = false;

    public abstract void Connect(string url, OPCItem[] items);
    public abstract void Disconnect();
    public abstract List<OPCItem> Browse(string startWithFilter, string containsFilter, int maxItemCount);
    public abstract OPCUpdateResponse UpdateIO(OPCUpdateRequest request);

    protected void WriteLog(string text)
    {
        if (DebugLog)
            Debug.Log(text);
    }

    public async UniTask ConnectAsync(string url, OPCItem[] items)
    {
        await UniTask.RunOnThreadPool(() => Connect(url, items));
    }

    public async UniTask DisconnectAsync()
    {
        await UniTask.RunOnThreadPool(() => Disconnect());
    }

    public async UniTask<List<OPCItem>> DiscoverItemsAsync(string startsWithFilter, string containsFilter, int maxItemCount)
    {
        var ret = new List<OPCItem>();
        // ret starts as an empty list but is replaced by whatever Browse returns, which may be
        // null.
        await UniTask.RunOnThreadPool(() => ret = Browse(startsWithFilter, containsFilter, maxItemCount));
        return ret;
    }

    public virtual async UniTask<OPCUpdateResponse> UpdateIOAsync(OPCUpdateRequest request)
    {
        OPCUpdateResponse resp = null;
        await UniTask.RunOnThreadPool(() => resp = UpdateIO(request));
        return resp;
    }
}
