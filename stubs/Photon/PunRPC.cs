// Stand-in for Photon PUN classic's PunRPC attribute: marks the methods that PhotonView.RPC may call by name.
using System;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}
