/*
 * A URL request with optional post content, checked through IsDone, Response and Error.
 */
using UnityEngine;

public interface IUrlRequest {

    void Load(string url, string postContent = null);
    bool IsDone { get; }
    string Response { get; }
    string Error { get; }
    void Dispose();
}
