// Stand-in for Photon PUN classic's PhotonStream: the values an observed component writes for, or reads from, the other phones.
using System.Collections.Generic;

public class PhotonStream
{
    private readonly List<object> values = new List<object>();
    private int readIndex;

    public bool isWriting { get; private set; }

    internal PhotonStream(bool write)
    {
        isWriting = write;
    }

    public void SendNext(object value)
    {
        if (isWriting)
            values.Add(value);
    }

    /// <summary>The next value read, or null past the last one.</summary>
    public object ReceiveNext()
    {
        if (isWriting || readIndex >= values.Count)
            return null;

        return values[readIndex++];
    }
}
