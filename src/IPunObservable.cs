using UnityEngine;

/// <summary>
/// Defines the OnPhotonSerializeView method to make it easy to implement correctly for observable scripts.
/// </summary>
public interface IPunObservable
{
    /// <summary>
    /// Called by PUN several times per second, so that your script can write and read synchronization data for the PhotonView.
    /// </summary>
    /// <remarks>
    /// Implementing this method, you can customize which data a PhotonView regularly synchronizes.
    /// Your code defines what is being sent (content) and how your data is used by receiving clients.
    ///
    /// Unlike other callbacks, OnPhotonSerializeView only gets called when it is assigned to a PhotonView as PhotonView.observed script.
    ///
    /// To make use of this method, the PhotonStream is essential. It will be in "writing" mode" on the client that controls a
    /// PhotonView (PhotonStream.IsWriting == true) and in "reading mode" on the remote clients that just receive that the
    /// controlling client sends.
    ///
    /// If you skip writing any value into the stream, PUN will skip the update. Used carefully, this can conserve bandwidth
    /// and messages (which have a limit per room/second).
    ///
    /// Note that OnPhotonSerializeView is not called on remote clients when the sender does not send any update. This can't
    /// be used as "x-times per second Update()".
    /// </remarks>
    /// <example>
    /// public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    /// {
    ///     // Netork player, receive data
    ///     if (stream.isReading)
    ///     {
    ///         this.correctPlayerPos = (Vector3)stream.ReceiveNext();
    ///         this.correctPlayerRot = (Quaternion)stream.ReceiveNext();
    ///     }
    ///     // Your player, send data
    ///     else
    ///     {
    ///         stream.SendNext(this.transform.position);
    ///         stream.SendNext(this.transform.rotation);
    ///     }
    ///
    /// }
    /// </example>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
