/*
 * On Start, loads a JSON manifest from Resources and parses it into BuildData. It fires the three
 * serialized events with it, then writes the app version and build number into an optional text
 * label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class CloudBuildInfo : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI BuildInfoText;

    [SerializeField]
    private UnityEventString onCloudBuildTargetNameChanged = new UnityEventString();

    [SerializeField]
    private UnityEventInt onBuildNumberChanged = new UnityEventInt();

    [SerializeField]
    private UnityEvent onBuildDataChanged = new UnityEvent();

    public BuildData BuildData { get; private set; }

    private void Start()
    {
        var manifest = Resources.Load<TextAsset>("UnityCloudBuildManifest.json");

        // Shown when the manifest is missing or does not parse, giving a label such as "1.0 -
        // #??".
        var buildNumber = "??";
        if (null != manifest)
        {
            BuildData = JsonUtility.FromJson<BuildData>(manifest.text);
            if (null != BuildData)
            {
                // BuildData is already assigned here, so listeners of any of the three events can
                // read the full data.
                onBuildDataChanged.Invoke();
                onCloudBuildTargetNameChanged.Invoke(BuildData.cloudBuildTargetName);
                onBuildNumberChanged.Invoke(BuildData.buildNumber);
                buildNumber = BuildData.buildNumber.ToString();
            }
        }

        if (null != BuildInfoText)
        {
            BuildInfoText.text = string.Format("{0} - #{1}", Application.version, buildNumber);
        }

        Resources.UnloadAsset(manifest);
        manifest = null;
    }
}
