using System;

namespace FpsRestClients.Models
{
    /// <summary>
    /// FPS client settings model
    /// </summary>
    public class FpsSettings
    {
        /// <summary>
        /// Base URL
        /// </summary>
        public Uri Server { get; set; }
        /// <summary>
        /// Developer key from the FPS personal account
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// User key from the FPS personal account
        /// </summary>
        public string UserToken { get; set; }

        /// <summary>
        /// Machine Token
        /// </summary>
        public string MachineToken { get; set; }
        /// <summary>
        /// Link lifetime in seconds
        /// </summary>
        public int PayLifetimeInSecond { get; set; }
        /// <summary>
        /// Cashier unique guid
        /// </summary>
        public string PosKey { get; set; }
    }
}
