/*
 * Holds one VSR ranking page from JSON: users, scores, countries and paging meta. State reports
 * "OK" only when at least one user came back, and "KO" otherwise.
 */
using System;

[Serializable]
public class ServiceJSONResponseVSR : ServiceJSONResponseBase
{	// Vars
	public DataVSRUser[] users;
	public DataVSRScore[] scores;
	public DataVSRCountry[] countries;
	public DataVSRMeta meta;

	public override string State
	{
		get
        { return users != null && users.Length > 0 ? "OK" : "KO"; }
	}

	public ServiceJSONResponseVSR() : base()
	{
	}

	public DataVSRUser GetUserByName(string name)
	{
		// Returns the first user whose nickname matches exactly, with a case-sensitive ordinal
		// comparison, or null when none matches. Throws if users is null.
		foreach(var user in this.users)
        {
			if (user.nickname == name) return user;
        }

		return null;
	}

	public override string ToString()
	{
        string strRes = "VSR: \n";

        strRes += "Users: \n";
        foreach (var user in users)
        {
            strRes += "User: " + user.ToString() + "\n";
        }
        if (scores != null)
        {
            strRes += "--------------------------\n";
            foreach (var item in scores)
            {
                // Null score entries are skipped, whereas users and countries are dereferenced
                // directly.
                if (item == null)
                    continue;
                strRes += "Score: " + item.ToString() + "\n";
            }
        }

        strRes += "--------------------------\n";
        foreach (var countrie in countries)
        {
            strRes += "Country: " + countrie.ToString() + "\n";
        }

        strRes += "--------------------------\n";
        strRes += "Meta: " + meta.ToString() + "\n";

        return strRes;
	}
}
