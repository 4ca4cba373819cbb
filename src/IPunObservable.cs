/// <summary>
/// This interface is used as definition of "available methods" for OnPhotonSerializeView.
/// </summary>
/// <remarks>
/// OnPhotonSerializeView expects objects to implement this interface.
/// </remarks>
public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
