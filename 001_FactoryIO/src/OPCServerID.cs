/*
 * Names a server by display name and URL, flagging DA or UA.
 */
using System;

public class OPCServerID
{
    public String Name;
    public String Url;
    public bool IsDA;
}
