using System;
using UnityEngine;
using System.Collections.Generic;
using AlvaRen.Common;
using AlvaRen.Common.Protocol;
using AlvaRen.Common.Config;

/// <summary>
/// This object is filled if an autorefund happens.
/// </summary>
[Serializable]
public struct PenaltyBoatState
{
    ///Name of the player
    public string name;
    /// The color of the boat
	public string color;
    /// Position of the player (2D position)
	public Vector2 position;
    /// Heading of the boat
	public float heading;
    /// The speed of the Player
	public float speed;
    /// The rot speed of the player
	public float rotSpeed;
    /// How far away the player is (in meters)
	public float distance;
    /// The angle between the Wind and the direction
	public float twd;
    /// Indicator if the boat is on port in the moment of creating this struct
	public bool isOnPortTack;
    /// Indicator if the player's sails are up
	public bool spiUp;
    /// The index of the next leg the boat is heading towards
	public int legIndex;
    /// The distance of the boat to the next leg
	public float distanceToLegEnd;

    /// <summary>
    /// Create this structs with the user information
    /// </summary>
    /// <param name="user">The user, of which the data should be stored (Testrun or the DQed player)</param>
	public PenaltyBoatState(User user)
    {
        // Reads user.BoatData.DisplayedState without null checks, so the user must have boat data
        // when this runs.
        legIndex = user.LegIndex;
		name = user.Name;
		color = user.Color.ToHexa ();
		distanceToLegEnd = user.DistanceToLegEnd;

		AlvaRen.Common.BoatState boatState = user.BoatData.DisplayedState;
		speed = boatState.Advance.SpeedKnots;
		rotSpeed = boatState.Rotation.Speed;

		UnityEngine.Vector3 v = boatState.Advance.Position.ToVector3 ();
		// The simulation position is stored with z as x and x as y. ApplyToGameObject reverses
		// this by putting x back into world x and y into world z.
		position = new Vector2 (v.z, v.x);

		heading = boatState.Rotation.HeadingDegrees.ToUnityBoatHeadingDegrees ();

		spiUp = boatState.Sails.IsInGennaker;
		twd = boatState.Wind.TwdDegrees;
		isOnPortTack = boatState.Wind.IsOnPortTack;

		// Distance is zero here. The report constructor sets it for nearby boats only, so the
		// penalized boat keeps zero.
		distance = 0f;
	}

    /// <summary>
    /// Apply the attributes of this struct to a gameObject.
    /// </summary>
    /// <param name="boat">The gameObject that should have the attributes of this struct</param>
	public void ApplyToGameObject(Boat boat)
    {
		boat.gameObject.name = name;
		boat.transform.position = new Vector3 (position.x, 0.0f, position.y);
		boat.transform.rotation = Quaternion.Euler (0.0f, heading, 0.0f);
		if (boat.boatSkeleton.gennakerSail.sailPivot != null) {
			boat.boatSkeleton.gennakerSail.sailPivot.gameObject.SetActive (spiUp);
		}
		if (boat.boatSkeleton.jibSail.sailPivot != null) {
			boat.boatSkeleton.jibSail.sailPivot.gameObject.SetActive (!spiUp);
		}
		// An empty or null colour leaves the boat's current decoration colour unchanged.
		if (color != null && color != "") {
			BoatDecoration boatDeco = boat.GetComponent<BoatDecoration> ();
			if (boatDeco != null) {
				boatDeco.SetColor (default(Color).FromHexa (color, 256));
			}
		}
		// Hides the boat's UI so the replayed snapshot shows only the boat model.
		boat.BoatUIManager.gameObject.SetActive (false);
	}
}

/// <summary>
/// This serialisable object stores a lot of information about what happened when a 
/// player violated the one of the sailing international rules. <see cref="http://www.cips-sailing.org/rules-of-racing" />
/// The object is sent to sentry in a timely manner to record anomalies.
/// </summary>
[Serializable]
public class PenaltyReport
{
    /// The reason why the penalty happened.  <see cref="AlvaRen.Common.Protocol.PenaltyReasons" />
	public string penaltyReason;
    /// The time (in sec) of the run. It is not just an int, so it can read NaN, if the script is broken.
	public string gameTime;
    /// The ID of the challenge played.
	public string challengeId;
    /// The ID of the room in which the challenge has been played.
	public string roomID;
	public PenaltyBoatState penalizedBoatState;
	public PenaltyBoatState[] nearPenalizedBoatStates;
	public Vector2[] nextBouysPosition;
    /// The radius of the penalized bouys in meters
	public float bouyCircleRadius;

    private const float maxUsersDistance = 30f;
	private const int maxUsersNb = 3;

    /// <summary>
    /// Create a penaltyReport. This report contains all important information surrounding the persons penalty.
    /// </summary>
    /// <param name="user">The player, which takes the penalty.</param>
    /// <param name="allUsers">All other players in the race</param>
    /// <param name="gameConfig">The configuration of a challenge.</param>
	public PenaltyReport(User user, List<User> allUsers, GameConfig gameConfig)
    {
		//needed to resend this later.
		challengeId = gameConfig.Challenge.ID;
		// Needs an active Photon room, since PhotonNetwork.room is read directly.
		roomID = PhotonNetwork.room.name;
		penaltyReason = user.LastPenalty.Reason.ToString();

        //catch game time value
		ElapsedTimePanel timePanel = GameObject.FindObjectOfType<ElapsedTimePanel> ();
		if (timePanel != null) {
			// A negative timer value ends the constructor early, so buoys, radius and boat states
			// stay unset and gameTime stays null.
			if (timePanel.timerValueMs < 0) // If for some reason, the timer value is invalid
            {
				return;
			}
			gameTime = timePanel.FormattedText;
		}

        // have the bouys Position readily available
		int legIndex = user.LegIndex;
		nextBouysPosition = new Vector2[] { };
		if (GameplayManager.Instance != null) {
			List<Vector2> temp = new List<Vector2> ();
			// Leg index 0 is excluded, so no buoy positions are recorded on the first leg.
			if (legIndex > 0 && GameplayManager.Instance.Legs.Length > legIndex) {
				GameplayManager.LegInfo nextLeg = GameplayManager.Instance.Legs [legIndex];
				if (nextLeg.legUnityStartPositions != null) {
					foreach (Vector3 v3 in nextLeg.legUnityStartPositions) {
						// World x and z become the 2D coordinates here, unlike PenaltyBoatState,
						// which swaps them.
						temp.Add (new Vector2 (v3.x, v3.z));
					}
					nextBouysPosition = temp.ToArray ();
				}
			}
		}

        //Bouy circle estimated to be 3 times the size of the hull-length
		bouyCircleRadius = gameConfig.Boat.General.HullLengthMeters * 3f;

        // store the penalized player in the PenaltyBoatState
		penalizedBoatState = new PenaltyBoatState (user);

        // store near players if the penalty isn't a markCollision
		if (user.LastPenalty.Reason != PenaltyReasons.MarkCollision) {
			List<PenaltyBoatState> nearBoats = new List<PenaltyBoatState> ();
            // get close players
			foreach (User other in allUsers) {
				// Boats are taken in list order until three are found, so the three kept are not
				// necessarily the three nearest.
				if (other.Id != user.Id && nearBoats.Count < maxUsersNb) {
					float distance = UnityEngine.Vector3.Distance (other.BoatData.DisplayedState.Advance.Position.ToVector3(), user.BoatData.DisplayedState.Advance.Position.ToVector3 ());
					if (distance < maxUsersDistance) {
						PenaltyBoatState pbs = new PenaltyBoatState (other);
						pbs.distance = distance;
						nearBoats.Add (pbs);
					}
				}
			}
            // sort  molto importante if more than 3 (Which is not allowed at the current moment)
			if (nearBoats.Count > 0) {
				nearBoats.Sort (delegate(PenaltyBoatState p1, PenaltyBoatState p2) {
					// The cast to int truncates, so boats less than 1 m apart in distance compare
					// as equal and their order is not defined.
					return (int)(p1.distance - p2.distance);
				});
				nearPenalizedBoatStates = nearBoats.ToArray ();
            }
		}
	}
}
