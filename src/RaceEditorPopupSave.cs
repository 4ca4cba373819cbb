/*
 * Writes the RaceEditorDataManager's current JSON to a file or to the clipboard, then shows one of
 * three status views: copied, saved or an error message. Each read of _JsonData checks the manager
 * and its JSON. On failure it switches to the error view and returns null, so Save and Copy simply
 * stop.
 */
using TMPro;
using UnityEngine;

public class RaceEditorPopupSave : MonoBehaviour
{
    [SerializeField] private GameObject m_logCopy = null;
    [SerializeField] private GameObject m_logSave = null;
    [SerializeField] private TextMeshProUGUI m_logError = null;


    private string _JsonData
    {
        get
        {
            RaceEditorDataManager rdm = Singleton<RaceEditorDataManager>.Instance;
            if (rdm == null)
            {
                _OnError("Race editor data manager not found");
                return null;
            }

            string jsonData = rdm.JsonData;
            if (string.IsNullOrEmpty(jsonData))
            {
                _OnError("Error generating the json");
                return null;
            }

            return rdm.JsonData;
        }
    }

    #region monobehaviour
    private void OnEnable()
    {
        // All status views are hidden each time the popup opens, so a message from an earlier use
        // is not shown.
        m_logCopy.SetActive(false);
        m_logSave.SetActive(false);
        m_logError.gameObject.SetActive(false);
    }
    #endregion monobehaviour

    #region methods
    public void Save()
    {
        string jsonData = _JsonData;
        if (!string.IsNullOrEmpty(jsonData))
        {
            RaceEditorDataManager rdm = Singleton<RaceEditorDataManager>.Instance;
            // The file name carries the manager's race id, as racecourse_{id}.json. Without a
            // manager it falls back to racecourse.json.
            string fileName = rdm != null ? string.Format("racecourse_{0}.json", rdm.RaceIdStr) : "racecourse.json";
            IOUtils.SaveFile(fileName, jsonData);

            m_logCopy.SetActive(false);
            m_logSave.SetActive(true);
            m_logError.gameObject.SetActive(false);
        }
    }

    public void Copy()
    {
        string jsonData = _JsonData;
        if (string.IsNullOrEmpty(jsonData))
            return;
        StringExtensions.CopyToClipboard(jsonData);

        m_logCopy.SetActive(true);
        m_logSave.SetActive(false);
        m_logError.gameObject.SetActive(false);
    }
    #endregion methods

    #region private
    private void _OnError(string error)
    {
        m_logCopy.SetActive(false);
        m_logSave.SetActive(false);
        // An empty error gets fallback text, so the error view never shows blank.
        if (string.IsNullOrEmpty(error))
            error = "Unknown error";

        m_logError.text = error;
        m_logError.gameObject.SetActive(true);
    }
    #endregion private
}
