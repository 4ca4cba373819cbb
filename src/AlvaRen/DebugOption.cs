/*
 * Base class for persistent debug toggles. Each option holds an on state, loads it when enabled
 * (from PlayerPrefs under debugName, or else the default), applies it, and saves it on each change
 * and when disabled. Subclasses override OnSwitch to act on the state and may override Load to
 * read the state from elsewhere. Keyboard keys flip the option while the debug manager allows
 * debugging. Scene loads can re-run the load-and-apply step.
 */
namespace AlvaRen
{
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class DebugOption : MonoBehaviour
    {
        [SerializeField]
        private bool defaultIsOn;

        [SerializeField]
        private bool reloadOnSceneChange;

        [SerializeField]
        private bool saveState = true;

        [SerializeField]
        private bool forceSwitchOnStart = true;

        [SerializeField]
        private string debugName = string.Empty;

        [SerializeField]
        private KeyEvent keyEvent = new KeyEvent();

        [SerializeField]
        private KeyEvent alternativeKeyEvent = new KeyEvent();

        [SerializeField]
        private UnityEventBool onSwitch = new UnityEventBool();

        public bool IsOn
        {
            get;
            protected set;
        }

        public void Switch(bool on)
        {
            this.Switch(on, false);
        }

        /// <summary>
        /// A change runs the subclass OnSwitch first, then the inspector listeners, then saving.
        /// With force set, the whole chain runs even when the state is unchanged.
        /// </summary>
        protected void Switch(bool on, bool force)
        {
            if (on != this.IsOn || force)
            {
                this.IsOn = on;
                this.OnSwitch(this.IsOn);
                this.onSwitch.Invoke(this.IsOn);
                this.Save();
            }
        }

        protected virtual void OnSwitch(bool on)
        {
            // Nop
        }

        private void Awake()
        {
            SceneManager.sceneLoaded += this.OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (this.reloadOnSceneChange)
            {
                this.Load();
                this.Switch(this.IsOn, this.forceSwitchOnStart);
            }
        }

        private void Update()
        {
            if (Singleton<DebugManager>.Instance.AllowDebug)
            {
                if (this.keyEvent.IsCurrentEvent() || this.alternativeKeyEvent.IsCurrentEvent())
                {
                    this.Switch(!this.IsOn);
                }
            }
        }

        private void OnEnable()
        {
            this.Load();
            // With forceSwitchOnStart, the loaded state is applied even when it equals the current
            // IsOn, so subclasses get their first OnSwitch.
            this.Switch(this.IsOn, this.forceSwitchOnStart);
        }

        private void OnDisable()
        {
            this.Save();
        }

        private void Save()
        {
            if (this.saveState)
            {
                // Stored as 1 or 0. Options that share a debugName share one key.
                PlayerPrefs.SetInt(this.debugName, this.IsOn ? 1 : 0);
            }
        }

        protected virtual void Load()
        {
            // Any stored value above zero counts as on. Without saving, or with no stored key, the
            // inspector default is used.
            this.IsOn = (this.saveState && PlayerPrefs.HasKey(this.debugName)) ? PlayerPrefs.GetInt(this.debugName) > 0 : this.defaultIsOn;
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= this.OnSceneLoaded;
        }
    }
}
