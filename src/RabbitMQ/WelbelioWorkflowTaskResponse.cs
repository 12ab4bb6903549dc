using System;

namespace ZalveNo.RabbitMQ
{
    /// <summary>
    /// Odpowiedź z serwisu
    /// </summary>
    public class WelbelioWorkflowTaskResponse : WelbelioWorkflowTaskBase
    {
        /// <summary>
        /// Public field defaulting to true; the copy constructor below carries it over.
        /// </summary>
        public bool ResponseSystemErrorIsRestartingProcess = true;

        public WelbelioWorkflowTaskResponse()
        {

        }

        /// <summary>
        /// Starts a response for a task, carrying over only its Id.
        /// </summary>
        public WelbelioWorkflowTaskResponse(WelbelioWorkflowTaskDetails welbelioWorkflowTaskDetails)
        {
            Id = welbelioWorkflowTaskDetails.Id;
        }

        /// <summary>
        /// Copies another response field by field.
        /// </summary>
        public WelbelioWorkflowTaskResponse(WelbelioWorkflowTaskResponse taskResponse)
        {
            Id = taskResponse.Id;
            ResponseId = taskResponse.ResponseId;
            ResponseObjectId = taskResponse.ResponseObjectId;
            ResponseObjectTypeId = taskResponse.ResponseObjectTypeId;
            ResponseText = taskResponse.ResponseText;
            ResponseData = taskResponse.ResponseData;
            ResponseSystemError = taskResponse.ResponseSystemError;
            ResponseSystemErrorIsRestartingProcess = taskResponse.ResponseSystemErrorIsRestartingProcess;
            ResponseErrorMessage = taskResponse.ResponseErrorMessage;
            ResponseErrorStacktrace = taskResponse.ResponseErrorStacktrace;
            ResponseUserActionRequired = taskResponse.ResponseUserActionRequired;
            ResponseUserActionRequiredMessagae = taskResponse.ResponseUserActionRequiredMessagae;
            // ReleaseCount is copied so repeated resubmissions keep their count.
            ReleaseCount = taskResponse.ReleaseCount;

            ProcessScheduleDate = taskResponse.ProcessScheduleDate;
            ResponseDate = taskResponse.ResponseDate;
        }

        private int? _responseId;

        /// <summary>
        /// Identyfikator odpowiedzi (numer)
        /// </summary>
        public int? ResponseId
        {
            get { return _responseId; }
            set { _responseId = value; }
        }

        private int? _responseObjectId;

        /// <summary>
        /// Dodatkowe informacje(Id) na potrzebę obsługi błedu
        /// </summary>
        public int? ResponseObjectId
        {
            get { return _responseObjectId; }
            set { _responseObjectId = value; }
        }

        private int? _responseObjectTypeId;

        /// <summary>
        /// Dodatkowe informacje(Typ obiektu) na potrzebę obsługi błedu ten sam typ obiektu co w zadaniu
        /// </summary>
        public int? ResponseObjectTypeId
        {
            get { return _responseObjectTypeId; }
            set { _responseObjectTypeId = value; }
        }
        private string _responseText;

        /// <summary>
        /// Tekst/Opis odpowiedzi
        /// </summary>
        public string ResponseText
        {
            get { return _responseText; }
            set { _responseText = value; }
        }

        private byte[] _responseData;

        /// <summary>
        /// szczegółowe info w przypadku wiadomosci i błędu
        /// </summary>
        public byte[] ResponseData
        {
            get { return _responseData; }
            set { _responseData = value; }
        }

        private bool? _responseSystemError;

        /// <summary>
        /// Czy błąd systemowy
        /// </summary>
        public bool? ResponseSystemError
        {
            get { return _responseSystemError; }
            set { _responseSystemError = value; }
        }

        private string _responseErrorMessage;

        /// <summary>
        /// Komunikat błędu
        /// </summary>
        public string ResponseErrorMessage
        {
            get { return _responseErrorMessage; }
            set { _responseErrorMessage = value; }
        }

        private string _responseErrorStacktrace;

        /// <summary>
        /// Pełny komunikat błędu
        /// </summary>
        public string ResponseErrorStacktrace
        {
            get { return _responseErrorStacktrace; }
            set { _responseErrorStacktrace = value; }
        }

        private bool? _responseUserActionRequired;

        /// <summary>
        /// Czy w wyniku błędu niezbędna akcja użytkownika
        /// JUŻ NIEUŻYWANE
        /// </summary>
        public bool? ResponseUserActionRequired
        {
            get { return _responseUserActionRequired; }
            set { _responseUserActionRequired = value; }
        }

        private string _responseUserActionRequiredMessagae;

        /// <summary>
        /// JUŻ NIEUŻYWANE
        /// Komunikat co powinien zrobić użytkownik w przypadku
        /// </summary>
        public string ResponseUserActionRequiredMessagae
        {
            get { return _responseUserActionRequiredMessagae; }
            set { _responseUserActionRequiredMessagae = value; }
        }

        private int? _releaseCount;

        /// <summary>
        /// Ilość wysłań
        /// </summary>
        public int? ReleaseCount
        {
            get { return _releaseCount; }
            set { _releaseCount = value; }
        }


        /// <summary>
        /// Setting a date when sending the task back schedules it for processing on that day.
        /// </summary>
        private DateTime? _processScheduleDate;

        /// <summary>
        /// TSK_ACT_SCHEDULE_DATE
        /// na potrzeby ponownego przetwarzania
        /// jeśli ustawiona zostanie data na przetwarzanie odsyłając zadanie to zostanie przetworzone w tym dniu
        /// </summary>
        public DateTime? ProcessScheduleDate
        {
            get { return _processScheduleDate; }
            set { _processScheduleDate = value; }
        }


        /// <summary>
        /// End time of the task; the processing duration is calculated from it.
        /// </summary>
        private DateTime? _responseDate;
        /// <summary>
        /// TSK_ACT_END
        /// na podstawie tej daty i czasu przeliczane jest ile czasu zajął proces
        /// </summary>
        public DateTime? ResponseDate
        {
            get { return _responseDate; }
            set { _responseDate = value; }
        }

    }
}
