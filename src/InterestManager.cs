/*
 * Each frame, hides other players' boats that are farther than visibilityRadiusMeters from the
 * local boat and shows those within it, by toggling their GameObjects. Nothing is done until the
 * local boat object exists. Null users, the local user and boats without objects are skipped.
 */
using UnityEngine;

public class InterestManager : Singleton<InterestManager> {
    [SerializeField] float visibilityRadiusMeters = 500;
    
	void Update () {

        User localUser = UsersManager.Instance.LocalUser;

        if (localUser != null
            && localUser.BoatData != null 
            && localUser.BoatData.BoatObject != null) {

            float distanceBetweenBoat;
        
            foreach (User user in UsersManager.Instance.Users) {
                if (user == null 
                    || user.IsLocal
                    || user.BoatData == null 
                    || user.BoatData.BoatObject == null) continue;

                distanceBetweenBoat = Vector3.Distance(user.BoatData.BoatObject.transform.position, localUser.BoatData.BoatObject.transform.position);

                // The strict comparison keeps a boat exactly at the radius visible. SetActive is
                // called only when the state must change.
                if (distanceBetweenBoat > visibilityRadiusMeters*1f) {
                    if (user.BoatData.BoatObject.gameObject.activeInHierarchy) {
                        user.BoatData.BoatObject.gameObject.SetActive(false);
                    }
                } else {

                    if (!user.BoatData.BoatObject.gameObject.activeInHierarchy) {
                        user.BoatData.BoatObject.gameObject.SetActive(true);
                    }
                }
            }
        }
	}
}
