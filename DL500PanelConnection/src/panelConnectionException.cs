/*
 * Defines two serializable exceptions for failures when connecting to a panel.
 * IncorrectPanelException carries the model, serial number, firmware version and optional language
 * of the panel that was reached, and takes its message from CultureResources. It writes these four
 * values out in GetObjectData and reads them back in its serialization constructor under matching
 * keys. NoAccessOnConnectException holds only a message and an inner exception and adds no state
 * of its own.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Resources;

using DL500.Config;


namespace DL500.Panel.Connection
{
    [Serializable]
    public class IncorrectPanelException : Exception, ISerializable
    {
        #region Private's fields

        #region panel info

        string model;
        string serialNumber;
        string firmwareVersion;
        /// <summary>
        /// Nullable so a panel reporting no language can still be described; a null here stays null
        /// through serialization.
        /// </summary>
        int? language = null;

        #endregion

        #endregion



        #region constructors

        [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
        public IncorrectPanelException() : base() 
        { 
            
        }
        
        [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
        public IncorrectPanelException(string message) : base(message)
        {
                    
        }

        [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
        public IncorrectPanelException(string message, Exception innerException)
            : base(message, innerException) 
        { 
            
        }

        /// <summary>
        /// The message comes from a resource key, so callers pass only panel details, and any of
        /// them may be null.
        /// </summary>
        public IncorrectPanelException(string model, string serialNumber, string firmwareVersion, int? language)
            : base(CultureResources.GetString("INCORRECT_PANEL_EXCEPTION"))
        {
            this.model = model;
            this.serialNumber = serialNumber;
            this.firmwareVersion = firmwareVersion;
            this.language = language;
        }

        /// <summary>
        /// Runs during deserialization; the keys must match those written in GetObjectData, or
        /// GetString and GetValue throw SerializationException.
        /// </summary>
        protected IncorrectPanelException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        {
            model = info.GetString("Model");
            serialNumber = info.GetString("SerialNumber");
            firmwareVersion = info.GetString("FirmwareVersion");
            // GetValue returns object, so a stored null comes back as null and the cast gives an
            // empty int?.
            language = (int?)info.GetValue("Language", typeof(int?));
        }

        #endregion


        #region Properties

        /// <summary>
        /// Panel model
        /// </summary>
        public string Model
        {
            get { return model; }
        }

        /// <summary>
        /// panel serial number
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// panel firmware version
        /// </summary>
        public string FirmwareVersion
        {
            get { return firmwareVersion; }
        }

        /// <summary>
        /// panel language
        /// </summary>
        public int? Language
        {
            get { return language; }
        }
        #endregion



        /// <summary>
        /// LinkDemand makes the immediate caller hold the serialization formatter permission.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call stores the message, inner exception and stack data that base(info,
            // context) restores on deserialization.
            base.GetObjectData(info, context);

            info.AddValue("Model", this.model, typeof(string));
            info.AddValue("SerialNumber", this.serialNumber, typeof(string));
            info.AddValue("FirmwareVersion", this.firmwareVersion, typeof(string));
            info.AddValue("Language", this.language, typeof(int?));
        }
    }

    [Serializable]
    public class NoAccessOnConnectException : Exception, ISerializable
    {

        #region constructors

        [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
        public NoAccessOnConnectException() : base() 
        { 
        }
        
        [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
        public NoAccessOnConnectException(string message) : base(message)
        {
                    
        }
        /// <summary>
        /// The only constructor of this type not marked Obsolete, so callers can use it without a
        /// warning.
        /// </summary>
        public NoAccessOnConnectException(string message, Exception innerException)
            : base(message, innerException) 
        { 
        }

        /// <summary>
        /// There are no fields of its own, so restoring the base state is enough.
        /// </summary>
        protected NoAccessOnConnectException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        {
        }

        #endregion
    }
}
