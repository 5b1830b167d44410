// Stand-in for Photon PUN classic's PhotonView: the network identity of a GameObject, its owner, and the RPCs to its components.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class PhotonView : UnityEngine.MonoBehaviour
{
    /// <summary>The components whose OnPhotonSerializeView writes this view's state while others are in the room.</summary>
    public List<Component> ObservedComponents = new List<Component>();

    // Serialized so that the copies made by Instantiate carry what PhotonNetwork.Instantiate set on the prefab.
    [SerializeField]
    private int assignedViewId;
    [SerializeField]
    private int ownerActorNumber;
    [SerializeField]
    private object[] assignedData;

    public int viewID
    {
        get { return assignedViewId; }
    }

    /// <summary>The data given to PhotonNetwork.Instantiate, or null.</summary>
    public object[] instantiationData
    {
        get { return assignedData; }
    }

    /// <summary>The player in the current room who owns this view; null for a view of the scene or an owner not in the room.</summary>
    public PhotonPlayer owner
    {
        get { return PhotonNetwork.FindPlayer(ownerActorNumber); }
    }

    /// <summary>
    /// True when this client controls the view: it instantiated it, or the view belongs to the scene and this client
    /// is master client.
    /// </summary>
    public bool isMine
    {
        get
        {
            if (ownerActorNumber == 0)
                return PhotonNetwork.isMasterClient;

            return PhotonNetwork.inRoom && ownerActorNumber == PhotonNetwork.player.ID;
        }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters ?? new object[] { null });
    }

    internal void Assign(int viewId, int ownerActor, object[] data)
    {
        assignedViewId = viewId;
        ownerActorNumber = ownerActor;
        assignedData = data;
    }

    /// <summary>Calls the [PunRPC] method of that name on every component of this GameObject that has one for these arguments.</summary>
    internal void ExecuteRpc(string methodName, object[] parameters, PhotonPlayer sender)
    {
        PhotonMessageInfo info = new PhotonMessageInfo(sender, Time.time, this);
        bool found = false;

        foreach (UnityEngine.MonoBehaviour behaviour in GetComponents<UnityEngine.MonoBehaviour>())
        {
            if (behaviour == null)
                continue;

            bool wantsInfo;
            MethodInfo method = FindRpc(behaviour.GetType(), methodName, parameters, out wantsInfo);
            if (method == null)
                continue;

            found = true;
            object[] arguments = parameters;
            if (wantsInfo)
            {
                arguments = new object[parameters.Length + 1];
                parameters.CopyTo(arguments, 0);
                arguments[parameters.Length] = info;
            }

            try
            {
                method.Invoke(behaviour, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError("RPC " + methodName + " on " + name + " failed: " + e.InnerException);
            }
        }

        if (!found)
            Debug.LogError("PhotonView " + viewID + " (" + name + ") has no [PunRPC] method " + methodName + " taking " + parameters.Length + " argument(s) of these types");
    }

    /// <summary>Lets every observed component write its state, as the owner does for the other phones.</summary>
    internal void Serialize()
    {
        PhotonMessageInfo info = new PhotonMessageInfo(PhotonNetwork.player, Time.time, this);

        foreach (Component component in ObservedComponents)
        {
            // Only components of this view's own hierarchy are observed.
            if (component == null || !component.transform.IsChildOf(transform))
                continue;

            MethodInfo method = component.GetType().GetMethod("OnPhotonSerializeView",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new Type[] { typeof(PhotonStream), typeof(PhotonMessageInfo) }, null);
            if (method == null)
                continue;

            try
            {
                method.Invoke(component, new object[] { new PhotonStream(true), info });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError("OnPhotonSerializeView of " + component.GetType().Name + " on " + name + " failed: " + e.InnerException);
            }
        }
    }

    private static MethodInfo FindRpc(Type type, string methodName, object[] parameters, out bool wantsInfo)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo method in t.GetMethods(flags))
            {
                if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true))
                    continue;

                if (Fits(method.GetParameters(), parameters, out wantsInfo))
                    return method;
            }
        }

        wantsInfo = false;
        return null;
    }

    /// <summary>The arguments fit the parameters one by one, with an optional PhotonMessageInfo last.</summary>
    private static bool Fits(ParameterInfo[] declared, object[] parameters, out bool wantsInfo)
    {
        wantsInfo = declared.Length == parameters.Length + 1
            && declared[declared.Length - 1].ParameterType == typeof(PhotonMessageInfo);

        if (declared.Length != parameters.Length && !wantsInfo)
            return false;

        for (int i = 0; i < parameters.Length; i++)
        {
            Type type = declared[i].ParameterType;
            object value = parameters[i];

            if (value == null)
            {
                if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                    return false;
            }
            else if (!type.IsInstanceOfType(value))
            {
                return false;
            }
        }

        return true;
    }
}
