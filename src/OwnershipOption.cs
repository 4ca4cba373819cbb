public enum OwnershipOption
{
    /// <summary>Fixed: The current owner keeps ownership regardless of the setting of the owner and the isMine.
    /// This is great for GameObjects & things that should stay under a particular user's control: e.g. ChatObject etc.
    /// The current owner can also Destroy the GameObject, but no one else can.
    /// </summary>
    Fixed,


    /// <summary>Takeover: Anyone can call TransferOwnership.  Note that this means that conflicting TransferOwnership calls can happen simultaneously.
    /// In this case, the last call received by the server is the one that will take effect.
    /// <br /><br />
    /// This is great for turn-based games, or any time when ownership will pass between users.  Also possibly good for collectables.
    /// </summary>
    Takeover,


    /// <summary>Request: No change of ownership by PhotonView.TransferOwnership call: The current owner can allow the requester's ownership change.
    /// <br /><br />
    /// This is great where some equality of users is important. For instance: dragging a card over a pile then ownership should pass by being allowed.
    /// </summary>
    Request,
}
