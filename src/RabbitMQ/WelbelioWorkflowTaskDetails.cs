using System;

namespace ZalveNo.RabbitMQ
{
    /// <summary>
    /// Szczegóły zadania
    /// </summary>
    public class WelbelioWorkflowTaskDetails : WelbelioWorkflowTaskBase
    {
        private DateTime _processDate;
        private int _processActionId;
        private string _processActionName;
        /// <summary>
        /// Public field with no setter on ProcessActionCode, so the value can be assigned only
        /// through this field.
        /// </summary>
        public int _processActionCode;
        private string _processActionText;
        /// <summary>
        /// Raw action data as a byte array; may be null.
        /// </summary>
        private byte[] processActionData;
        private string _processModuleName;
        private int? _systemUserId;
        private string _externalUsername;
        private int? _processObjectId;
        private int? _processObjectTypeId;
        private int? processExecutionId;
        private DateTime? _workerDateStart;
        private DateTime? _workerDateEnd;
        /// <summary>
        /// Scheduling date for the task, separate from the one carried by responses and releases.
        /// </summary>
        private DateTime? _processScheduleDate;
        private int? _eventUserId;
        /// <summary>
        /// Number of times the task was sent; null when unknown.
        /// </summary>
        private int? _releaseCount;

        /// <summary>
        ///  Data kolejkowania zadania
        /// </summary>
        public DateTime ProcessDate
        {
            get { return _processDate; }
            set { _processDate = value; }
        }

        /// <summary>
        /// Identyfikator akcji (numer)
        /// </summary>
        public int ProcessActionId
        {
            get { return _processActionId; }
            set { _processActionId = value; }
        }

        /// <summary>
        /// Nazwa akcji
        /// </summary>
        public string ProcessActionName
        {
            get { return _processActionName; }
            set { _processActionName = value; }
        }

        /// <summary>
        /// Kod akcji zdefiniowany literą
        /// </summary>
        public int ProcessActionCode
        {
            // Read-only property backed by the public field _processActionCode.
            get { return _processActionCode; }
        }


        /// <summary>
        /// opsis akcji
        /// </summary>
        public string ProcessActionText
        {
            get { return _processActionText; }
            set { _processActionText = value; }
        }


        /// <summary>
        /// clob z informajami dotyczącymi parametru akcji
        /// </summary>
        public byte[] ProcessActionData
        {
            get { return processActionData; }
            set { processActionData = value; }
        }


        /// <summary>
        /// ezwa procesu lub modulu ID_WORKERA zleceniodawcy
        /// </summary>
        public string ProcessModuleName
        {
            get { return _processModuleName; }
            set { _processModuleName = value; }
        }


        /// <summary>
        /// id Usera inicjującego proces
        /// </summary>
        public int? SystemUserId
        {
            get { return _systemUserId; }
            set { _systemUserId = value; }
        }


        /// <summary>
        /// nazwa Userta inicjującego proces (spoza systemu Optivum)
        /// </summary>
        public string ExternalUsername
        {
            get { return _externalUsername; }
            set { _externalUsername = value; }
        }


        /// <summary>
        /// ID obiektu CO procesu
        /// </summary>
        public int? ProcessObjectId
        {
            get { return _processObjectId; }
            set { _processObjectId = value; }
        }


        /// <summary>
        /// typ obiektu CO procesu
        /// </summary>
        public int? ProcessObjectTypeId
        {
            get { return _processObjectTypeId; }
            set { _processObjectTypeId = value; }
        }


        /// <summary>
        /// id zadania (procesu) w kolejce rabbitMQ
        /// </summary>
        public int? ProcessExecutionId
        {
            get { return processExecutionId; }
            set { processExecutionId = value; }
        }


        /// <summary>
        /// początek zadania aktualny
        /// </summary>
        public DateTime? WorkerDateStart
        {
            get { return _workerDateStart; }
            set { _workerDateStart = value; }
        }


        /// <summary>
        /// data zakończenia zadania apliaktualny
        /// </summary>
        public DateTime? WorkerDateEnd
        {
            get { return _workerDateEnd; }
            set { _workerDateEnd = value; }
        }


        /// <summary>
        /// data przetwarzania skozystaj z tego parametru aby  zaplanować wykonanie procesu (szczegóły w gitHUB )
        /// </summary>
        public DateTime? ProcessScheduleDate
        {
            get { return _processScheduleDate; }
            set { _processScheduleDate = value; }
        }


        /// <summary>
        /// id Usera POWODUJĄCEGO proces - np. inicjuje FUP, odswierza -  podobnie jak processUserId
        /// </summary>
        public int? EventUserId
        {
            get { return _eventUserId; }
            set { _eventUserId = value; }
        }

        /// <summary>
        /// ID_AKTU
        /// </summary>
        public int? ProcessObject2Id { get; set; }

        /// <summary>
        /// ID_TYPU_AKTU
        /// </summary>
        public int? ProcessObjectType2Id { get; set; }
        /// <summary>
        /// FGUID
        /// </summary>
        public string FGUID { get; set; }
        /// <summary>
        /// Obiekt serializowany do json
        /// </summary>
        public string ObjectJSON { get; set; }

        /// <summary>
        /// Ilość wysłań
        /// </summary>
        public int? ReleaseCount
        {
            get { return _releaseCount; }
            set { _releaseCount = value; }
        }
    }
}
