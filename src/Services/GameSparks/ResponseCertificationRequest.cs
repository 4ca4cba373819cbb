/// <summary>
/// Certification request states; a successful certification request response marks the current
/// player's status as pending.
/// </summary>
public enum CertificationRequestStatus
{
	pending,
	rejected,
	validated,
	none
}

namespace Services.GameSparks
{
	public class ResponseCertificationRequest : ResponseBase<ResponseCertificationRequest>
	{
		public ResponseCertificationRequest() : base("scriptData", true)
		{

		}

		public override ResponseCertificationRequest FromJsonDict(System.Collections.Generic.Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}
			// Skipped when no manager or player details exist, though IsValid is still set.
			if (GameSparksManager.Instance != null && GameSparksManager.Instance.playerDetails != null)
			{
				GameSparksManager.Instance.playerDetails.certificationRequestStatus = CertificationRequestStatus.pending;
			}
			IsValid = true;
			return this;
		}
	}
}
