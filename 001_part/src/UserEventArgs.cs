using System;

#region UserEventArgs
/// <summary>
/// Class that represents the data of some user event.
/// Used in process UserEventListener data exchange
/// </summary>
public class UserEventArgs : EventArgs
{
  #region Methods
  /// <summary>
  /// Constructor
  /// </summary>
  /// <param name="_type">User event type</param>
  public UserEventArgs(UserEventType _type)
  {
    // Only the event type is carried; any other data has to come from the sender.
    type = _type;
  }
  #endregion
  #region Attributes
  /// <summary>
  /// Event type
  /// </summary>
  public UserEventType type;
  #endregion
}
#endregion
