namespace GarreNex
{
    /// <summary>
    /// What a LyncConnectEventArgs reports about the Skype for Business client.
    /// </summary>
    public enum LyncEventCode
    {
        Normal,
        ShuttingDown,
        IncorrectCredential,
        IncorrectCredentialRequestCalendarData,
        UnableToSignIn,
        LogoffAndUnableToSignIn,
        CertificateNotTrusted,
        LostNetwork
    }
}
