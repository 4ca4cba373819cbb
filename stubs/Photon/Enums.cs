// Stand-in for Photon PUN classic (not rebuilt): the PUN enums that src uses and does not declare itself.

/// <summary>Detailed state of the client on its way through master server, lobby and rooms.</summary>
public enum PeerState
{
	Uninitialized,
	PeerCreated,
	Queued,
	Authenticated,
	JoinedLobby,
	DisconnectingFromMasterserver,
	ConnectingToGameserver,
	ConnectedToGameserver,
	Joining,
	Joined,
	Leaving,
	DisconnectingFromGameserver,
	ConnectingToMasterserver,
	QueuedComingFromGameserver,
	Disconnecting,
	Disconnected,
	ConnectedToMaster,
	ConnectingToNameServer,
	ConnectedToNameServer,
	DisconnectingFromNameServer,
	Authenticating
}

/// <summary>Why a connection failed or ended (values are the client status codes).</summary>
public enum DisconnectCause
{
	ExceptionOnConnect = 1023,
	SecurityExceptionOnConnect = 1022,
	Exception = 1026,
	InternalReceiveException = 1039,
	DisconnectByClientTimeout = 1040,
	DisconnectByServerTimeout = 1041,
	DisconnectByServerUserLimit = 1042,
	DisconnectByServerLogic = 1043,
	DisconnectByServerReasonUnknown = 1044
}

/// <summary>Cloud region tokens (lower case, as Region.Parse reads them).</summary>
public enum CloudRegionCode
{
	eu = 0,
	us = 1,
	asia = 2,
	jp = 3,
	au = 5,
	usw = 6,
	sa = 7,
	cae = 8,
	kr = 9,
	@in = 10,
	none = 4
}
