/*
 * Scene-navigation buttons for the race editor. The close button hides itself when there is no
 * GameManager or scene controller; otherwise a click drops the stored editor JSON and loads the
 * lobby. The open button deactivates its root object, or itself when no root is set, every time it
 * is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RaceEditor
{
    [RequireComponent(typeof(Button))]
    public class RaceEditorCloseButton : MonoBehaviour
    {
        private void Start()
        {
            if( Singleton<GameManager>.Instance == null || Singleton<GameManager>.Instance.SceneController == null )
            {
                // Hiding the button here means _OnClick can use the scene controller without
                // checking it again.
                gameObject.SetActive(false);
                return;
            }

            GetComponent<Button>().onClick.AddListener( _OnClick );
        }

        private void _OnClick()
        {
            RaceEditorDataManager.LastValidJsonData = null;
            Singleton<GameManager>.Instance.SceneController.LoadLobbyScene();
        }
    }

    [RequireComponent(typeof(Button))]
    public class RaceEditorOpenButton : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_root;

        private void OnEnable()
        {
            if( m_root == null )
            {
                m_root = gameObject;
            }
            m_root.SetActive(false);
        }

        private void _OnClick()
        {
            Singleton<GameManager>.Instance.SceneController.LoadRaceEditorScene();
        }
    }
}
