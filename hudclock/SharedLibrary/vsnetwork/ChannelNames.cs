using Vintagestory.API.Common;

namespace SharedLibrary.vsnetwork
{
    public class ChannelNames
    {

        /// <summary>
        /// Private so the class is never instantiated. Client and server must register channels
        /// with these same strings to be paired.
        /// </summary>
        private ChannelNames()
        {
            
        }

        /// <summary>
        /// The channel for sending the time to the clients
        /// </summary>
        public static readonly string GAME_RiftWeather = "riftWeather";

        /// <summary>
        /// The channel the client requests information about the claim of the block he is on
        /// </summary>
        public static readonly string ClaimInfoRequest = "ClaimInfoRequestChannel";

        /// <summary>
        /// The channel the server sends back who the block is claimed by. Null if not claimed
        /// </summary>
        public static readonly string ClaimInfoRespone = "ClaimInfoResponseChannel";
    }
}
