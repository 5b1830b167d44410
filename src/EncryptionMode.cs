/// <summary>
/// Byte keys for the parameters of an encryption setup: Mode, Secret1 and Secret2. The enum below
/// lists the modes those parameters select. PayloadEncryption is 0 and DatagramEncryption is fixed
/// at 10, so the mode values are not contiguous.
/// </summary>
public static class EncryptionDataParameters
{
    /// <summary>Key to set a Mode of encryption. Set before you join/create a room to use encrypted communication.</summary>
    public const byte Mode = 0;

    /// <summary>Key to set the first secret. Use either Secret1 for key-generation, Secret2, not both.</summary>
    public const byte Secret1 = 1;

    /// <summary>Key to set the second secret's value. Use either Secret1 or Secret2.</summary>
    public const byte Secret2 = 2;
}

/// <summary>Enumerates modes of encryption used with encrypted communication.</summary>
public enum EncryptionMode
{
    /// <summary>Message Payload gets encrypted. This is the default mode.</summary>
    PayloadEncryption,

    /// <summary>Fully encrypts all Datagram data. Slower but more secure.</summary>
    DatagramEncryption = 10,
}
