/// <summary>Lets you define which players in a room get your event.</summary>
/// <remarks>Refers to Room.Players, which is the room in which you are in.</remarks>
public enum ReceiverGroup : byte
{
    /// <summary>Default value sends to all in room, except the sender.</summary>
    Others=0,
    /// <summary>Sends to all in room, including sender.</summary>
    All=1,
    /// <summary>Send to only to the Master Client.</summary>
    MasterClient=2
}
