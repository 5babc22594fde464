using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalteZa.Utils;

namespace CalteZa.Models
{
    /// <summary>
    /// The usage log kept while the app runs: who is signed in, the actions since the last send,
    /// this device, and when the batch was closed (checkout).
    /// </summary>
    public class LogUserAction
    {
        public UserLog user { get; set; }
        public List<LogAction> actions { get; set; } = new List<LogAction>();
        public string id_device { get; set; } = Guid.NewGuid().ToString();
        public string checkout { get; set; }

        public void setCheckout()
        {
            checkout = DateTime.Now.ToString();
        }

        /// <summary>
        /// Sends the batch to the server and starts a new one.
        /// </summary>
        public async Task sendLog()
        {
            await CaltezaAPI.CreateLog(this);
            actions.Clear();
        }
    }

    /// <summary>
    /// One action, from when it was made to when it ended.
    /// </summary>
    public class LogAction
    {
        public int id_object { get; set; }
        public string type { get; set; }
        public string operation { get; set; }
        public string time_start { get; set; } = DateTime.Now.ToString();
        public string time_end { get; set; }

        public void setTimeEnd()
        {
            time_end = DateTime.Now.ToString();
        }
    }
}
