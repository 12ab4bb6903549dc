using System.Collections.Generic;

namespace ZalveNo.RabbitMQ
{
    /// <summary>
    /// Bazowa klasa zadania
    /// </summary>
    public class WelbelioWorkflowTaskBase
    {
        /// <summary>
        /// Task identifier copied into responses and releases built from a task.
        /// </summary>
        private int _id;

        /// <summary>
        /// Identyfikator zadania
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// parametry zadania
        /// </summary>
        public List<WelbelioWorkflowProcessParameter> Parameters { get; set; }
    }
}
