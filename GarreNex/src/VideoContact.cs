namespace GarreNex
{
    /// <summary>
    /// One staff member that a staff button calls, and how the latest call to them went.
    /// </summary>
    public class VideoContact
    {
        /// <summary>
        /// The address without the "sip:" prefix.
        /// </summary>
        public string Sipaddress { get; set; }
        public string TextButton { get; set; }
        public bool ActiveCall { get; set; }
        public bool IsPickedUpCall { get; set; }
        public bool IsHungupFromHelloDoor { get; set; }
        public bool IsLastIndexInCascadeList { get; set; }
    }
}
