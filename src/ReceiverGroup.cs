/// <summary>Defines target players of an RPC or event</summary>
public enum ReceiverGroup : byte
{
    /// <summary>Defines that the message goes to everyone else than the sender. Some overloads with ReceiverGroup parameter use this by default.</summary>
    Others,
    /// <summary>Send to all players, including the sender.</summary>
    All,
    /// <summary>Only send to the Master Client</summary>
    MasterClient
}
