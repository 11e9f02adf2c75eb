using System;
using System.Runtime.Serialization;
using DL500.Config;

namespace DL500.Panel.Connection
{
    /// <summary>
    /// Exception occured while trying to connect not supported Panel.
    /// </summary>
    [Serializable]
    public class NotSupportedPanelException : NotSupportedException, ISerializable
    {
        /// <summary>
        /// Panel model.
        /// </summary>
        private String model;

        /// <summary>
        /// Panel firmware version.
        /// </summary>
        private String firmwareVersion;

        /// <summary>
        /// Creates new exception.
        /// </summary>
        [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
        public NotSupportedPanelException()
        {
        }

        /// <summary>
        /// Creates new exception.
        /// </summary>
        /// <param name="message">The description of the exception</param>
        [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
        public NotSupportedPanelException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates new exception.
        /// </summary>
        /// <param name="message">The description of the exception</param>
        /// <param name="innerException">The exception on what this exception is depends.</param>
        [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
        public NotSupportedPanelException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates new exception.
        /// </summary>
        /// <param name="model">Panel model.</param>
        /// <param name="firmwareVersion">Panel firmware version.</param>
        public NotSupportedPanelException(String model, String firmwareVersion)
            : base(CultureResources.Format("NOT_SUPPORTED_PANEL_EXCEPTION", model, firmwareVersion))
        {
            // Kept separately from the formatted message so callers can read the model and version
            // without parsing text.
            this.model = model;
            this.firmwareVersion = firmwareVersion;
        }

        /// <summary>
        /// Creates new instance of the exception from serialized one.
        /// </summary>
        /// <param name="info">Serialized exception data.</param>
        /// <param name="context">Serialization context.</param>
        protected NotSupportedPanelException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These keys must match the ones written in GetObjectData, or deserialization fails.
            this.model = info.GetString("Model");
            this.firmwareVersion = info.GetString("FirmwareVersion");
        }

        /// <summary>
        /// Panel model.
        /// </summary>
        public String Model
        {
            get { return this.model; }
        }

        /// <summary>
        /// Panel firmware version.
        /// </summary>
        public String FirmwareVersion
        {
            get { return this.firmwareVersion; }
        }

        /// <summary>
        /// Stores the exception data for serialization.
        /// </summary>
        /// <param name="info">Serialized exception data.</param>
        /// <param name="context">Serialization context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first so the standard exception fields round-trip along
            // with Model and FirmwareVersion.
            base.GetObjectData(info, context);
            info.AddValue("Model", this.model);
            info.AddValue("FirmwareVersion", this.firmwareVersion);
        }
    }
}
