/*
 * Builds a resubmission message from a task response. It carries over the id, error details and
 * schedule date, and folds any response text into the error message with an "RT: " prefix.
 */
using System;

namespace ZalveNo.RabbitMQ
{
    /// <summary>
    /// Resubmit
    /// </summary>
    public class WelbelioWorkflowTaskRelease : WelbelioWorkflowTaskBase
    {

        /// <summary>
        /// Leaves every field at its default, so error message, stack trace and schedule date start
        /// out null.
        /// </summary>
        public WelbelioWorkflowTaskRelease()
        {
        }


        /// <summary>
        /// Konstruktor z wykorzystaniem odpowiedzi
        /// </summary>
        /// <param name="welbelioWorkflowTaskResponse"></param>
        public WelbelioWorkflowTaskRelease(WelbelioWorkflowTaskResponse welbelioWorkflowTaskResponse)
        {
            // The response must not be null; reading its members would throw a
            // NullReferenceException.
            Id = welbelioWorkflowTaskResponse.Id;
            ReleaseErrorMessage = welbelioWorkflowTaskResponse.ResponseErrorMessage;
            ReleaseErrorStacktrace = welbelioWorkflowTaskResponse.ResponseErrorStacktrace;
            ProcessScheduleDate = welbelioWorkflowTaskResponse.ProcessScheduleDate;


            // Whitespace-only text is ignored; e.g. text "timeout" with no error message gives
            // "RT: timeout", and with message "Failed" gives "Failed; RT: timeout".
            if (!String.IsNullOrWhiteSpace(welbelioWorkflowTaskResponse.ResponseText))
            {
                if (String.IsNullOrEmpty(ReleaseErrorMessage))
                {
                    ReleaseErrorMessage = "RT: " + welbelioWorkflowTaskResponse.ResponseText;
                }
                else
                {
                    ReleaseErrorMessage += "; RT: " + welbelioWorkflowTaskResponse.ResponseText;
                }
            }
        }

        private string _releaseErrorMessage;

        /// <summary>
        /// Komunikat błędu
        /// </summary>
        public string ReleaseErrorMessage
        {
            get { return _releaseErrorMessage; }
            set { _releaseErrorMessage = value; }
        }

        private string _releaseErrorStacktrace;
        /// <summary>
        /// Pełny komunikat błędu
        /// </summary>
        public string ReleaseErrorStacktrace
        {
            get { return _releaseErrorStacktrace; }
            set { _releaseErrorStacktrace = value; }
        }


        private DateTime? _processScheduleDate;

        /// <summary>
        /// TSK_ACT_SCHEDULE_DATE
        /// na potrzeby ponownego przetwarzania
        /// </summary>
        public DateTime? ProcessScheduleDate
        {
            get { return _processScheduleDate; }
            set { _processScheduleDate = value; }
        }


    }
}
