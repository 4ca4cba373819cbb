using UnityEngine;

/// <summary>
/// Interface for UI boards object
/// </summary>
internal interface IBoard{

    //Set Board Text
    void SetText(string str);

    //Get Board Text
    string GetText();
}
