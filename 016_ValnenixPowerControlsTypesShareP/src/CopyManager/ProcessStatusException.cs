namespace Valnenix.PowerControls.Types.SharePoint.CopyManager
{
    using System;
    using System.Collections.Generic;

    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types.SharePoint.Enumerations;

    /// <summary>
    /// This Exception class is designed to expose the Valnenix.PowerControls.Types.SharePoint.Enumerations.SharePointProcessStatus that was the cause for
    /// the exception as well as the severity and the strings to use for resolving the colorfu inserts {0}{1}{2} located within the message.
    /// </summary>
    class ProcessStatusException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the ProcessStatusExceptionClass.
        /// </summary>
        /// <param name="processStatus">The Valnenix.PowerControls.Types.SharePoint.Enumerations.SharePointProcessStatus value that is to exposed from this exception.</param>
        /// <param name="severity">The severity of the message.</param>
        public ProcessStatusException(SharePointProcessStatus processStatus, ProcessStatusSeverity severity)
            : this(processStatus, severity, string.Empty, null, null) { }

        /// <summary>
        /// Initializes a new instance of the ProcessStatusExceptionClass.
        /// </summary>
        /// <param name="processStatus">The Valnenix.PowerControls.Types.SharePoint.Enumerations.SharePointProcessStatus value that is to exposed from this exception.</param>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="traceMessage">The Message to assign as a base exception message.</param>
        public ProcessStatusException(SharePointProcessStatus processStatus, ProcessStatusSeverity severity, string traceMessage)
            : this(processStatus, severity, traceMessage, null, null) { }

        /// <summary>
        /// Initializes a new instance of the ProcessStatusExceptionClass.
        /// </summary>
        /// <param name="processStatus">The Valnenix.PowerControls.Types.SharePoint.Enumerations.SharePointProcessStatus value that is to exposed from this exception.</param>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="traceMessage">The Message to assign as a base exception message.</param>
        /// <param name="messageInserts">An array of message strings to insert into the customized message depending on the process status (ex: {0}{1}{2}).</param>
        public ProcessStatusException(SharePointProcessStatus processStatus, ProcessStatusSeverity severity, string traceMessage, string[] messageInserts)
            : this(processStatus, severity, traceMessage, messageInserts, null) { }

        /// <summary>
        /// Initializes a new instance of the ProcessStatusExceptionClass.
        /// </summary>
        /// <param name="processStatus">The Valnenix.PowerControls.Types.SharePoint.Enumerations.SharePointProcessStatus value that is to exposed from this exception.</param>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="traceMessage">The Message to assign as a base exception message.</param>
        /// <param name="messageInserts">An array of message strings to insert into the customized message depending on the process status (ex: {0}{1}{2}).</param>
        /// <param name="additionalMessages">An array of message strings to assign to the additionalMessages property of the exception class.</param>
        public ProcessStatusException(SharePointProcessStatus processStatus, ProcessStatusSeverity severity, string traceMessage, string[] messageInserts, string[] additionalMessages)
            : base (traceMessage)
        {
            this.processStatus = processStatus;
            this.severity = severity;

            if (messageInserts != null && messageInserts.Length > 0)
            {
                foreach (string messageInsert in messageInserts)
                {
                    this.messageInserts.Add(messageInsert);
                }
            }

            if (additionalMessages != null && additionalMessages.Length > 0)
            {
                foreach (string additionalMessage in additionalMessages)
                {
                    this.additionalMessages.Add(additionalMessage);
                }
            }
        }

        /// <summary>
        /// Gets the Valnenix.PowerControls.Types.SharePoint.Enumerations.SharePointProcessStatus value for this exception class.
        /// </summary>
        public SharePointProcessStatus Status
        {
            get { return this.processStatus; }
        }

        /// <summary>
        /// Gets an array of messageInserts for each item that should be replaced for the message insert pattern {[0-9]}
        /// </summary>
        public string[] MessageInserts
        {
            get { return this.messageInserts.ToArray(); }
        }

        /// <summary>
        /// Gets an array of additionalMessages that should be displayed to provide additional context for the exception.
        /// </summary>
        public string[] AdditionalMessages
        {
            get { return this.additionalMessages.ToArray(); }
        }

        /// <summary>
        /// Gets the severity of the message.
        /// </summary>
        public ProcessStatusSeverity Severity
        {
            get { return this.severity; }
        }

        private SharePointProcessStatus processStatus;
        private ProcessStatusSeverity severity;
        private List<string>messageInserts = new List<string>();
        private List<string>additionalMessages = new List<string>();
    }
}
