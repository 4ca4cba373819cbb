/*
 * Holds an email and password pair as a ScriptableObject asset that can be created from the
 * editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LoginData.asset", menuName = "Login Data", order = 520)]
public class LoginData : ScriptableObject
{
    public string email = "xxx";
    public string password = "yyy";

    public LoginData()
    { }

    public LoginData(string e, string p)
    {
        email = e;
        password = p;
    }
}
