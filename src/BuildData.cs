/*
 * Holds plain fields that JsonUtility fills from a build manifest; keys missing from the JSON keep
 * these defaults.
 */
using UnityEngine;

public class BuildData
{
    public int buildNumber;
    public string scmCommitId = string.Empty;
    public string scmBranch = string.Empty;
    public string buildStartTime = string.Empty;
    public string projectId = string.Empty;
    public string bundleId = string.Empty;
    public string unityVersion = string.Empty;
    public string cloudBuildTargetName = string.Empty;
}
