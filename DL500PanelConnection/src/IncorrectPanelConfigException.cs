/*
 * Exception that reports a panel configuration problem and carries three nullable values (duress,
 * PIN length and authorization) alongside a message read from culture resources. The values
 * survive serialization because GetObjectData writes them and the protected constructor reads them
 * back under the same key names.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

using DL500.Config;

namespace DL500.Panel.Connection {

  /// <summary>
  /// Incorrect config of panel.
  /// </summary>
  [Serializable]
  public class IncorrectPanelConfigException : Exception, ISerializable {
    private int? duress;
    private int? pinLength;
    private int? authorization;

    [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
    public IncorrectPanelConfigException() {
    }

    [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
    public IncorrectPanelConfigException(string message) : base(message) {
    }

    [Obsolete("The exception is provided only to remove warning from FxCop analyzer.")]
    public IncorrectPanelConfigException(string message, Exception innerException) : base(message, innerException) {
    }

    /// <summary>
    /// Creates a new instance of IncorrectPanelConfigException.
    /// </summary>
    /// <param name="duress">Duress flag.</param>
    /// <param name="pinLength">Pin length.</param>
    /// <param name="authorization">Authorization.</param>
    public IncorrectPanelConfigException(int? duress, int? pinLength, int? authorization) :
               base(CultureResources.GetString("INCORRECT_PANEL_CONFIG_EXCEPTION")) {
      // Any of the three values may be null, and they are stored unchanged for the read-only
      // properties.
      this.duress = duress;
      this.pinLength = pinLength;
      this.authorization = authorization;
    }

    /// <summary>
    /// Runs during deserialization and reads back the keys written by GetObjectData, so key names
    /// and the int? type must stay in step with that method.
    /// </summary>
    protected IncorrectPanelConfigException(SerializationInfo info, StreamingContext context) : base(info, context) {
      duress = (int?)info.GetValue("Duress", typeof(int?));
      pinLength = (int?)info.GetValue("PinLength", typeof(int?));
      authorization = (int?)info.GetValue("Authorization", typeof(int?));
    }

    /// <summary>
    /// Duress flag value.
    /// </summary>
    public int? Duress {
      get {
        return duress;
      }
    }

    /// <summary>
    /// Pin length value.
    /// </summary>
    public int? PinLength {
      get {
        return pinLength;
      }
    }

    /// <summary>
    /// Authorization value.
    /// </summary>
    public int? Authorization {
      get {
        return authorization;
      }
    }

    /// <summary>
    /// LinkDemand checks only the immediate caller for the serialization formatter permission.
    /// </summary>
    [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) {
      // The base call stores the message and other Exception state first, which the base
      // deserialization constructor restores.
      base.GetObjectData(info, context);
      info.AddValue("Duress", duress, typeof(int?));
      info.AddValue("PinLength", pinLength, typeof(int?));
      info.AddValue("Authorization", authorization, typeof(int?));
    }
  }
}
