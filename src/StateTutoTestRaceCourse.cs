/*
 * Tutorial state that checks a sailed course by spawning a start-line trigger and one disabled
 * trigger per course leg. Passing the start line sets the current leg to 0 and enables only the
 * first leg trigger. Each validated leg increments the counter, destroys the front trigger and
 * enables the next one, so at most one leg trigger is active. After each step it asks
 * GameplayManager to verify buoy states for the current leg and sets the highlight's LegId to the
 * leg index plus one.
 */
using UnityEngine;
using System.Collections.Generic;

public class StateTutoTestRaceCourse : StateTutoBase
{
    private GameObject m_startlineCollider;
    private TutorialHightlightBuoy m_highlightBuoy;

    private List<LegCollision> m_legColliders = new List<LegCollision>();

    /// <summary>
    /// -1 until the start line is passed, then 0 and upward as legs are validated.
    /// </summary>
    private int m_currLeg = -1;

    public StateTutoTestRaceCourse( TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager ) : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        // Fallback basin size used when the tutorial has no course config.
        float basinSize = 1000;
        if( m_manager != null && m_manager.CurrentGameConfig != null && m_manager.CurrentGameConfig.Course != null )
        {
            basinSize = m_manager.CurrentGameConfig.Course.Size;
        }

        GameObject prefab = Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider") as GameObject;
        m_startlineCollider = Object.Instantiate( prefab );
        StartLineCollision startLineCollider = m_startlineCollider.GetComponent<StartLineCollision>();
        startLineCollider.Setup( StartLineCollision.Side.Center, basinSize, _OnStartLinePassed );

        m_currLeg = -1; // waiting for startline to be passed.

        // FindObjectsOfTypeAll also returns inactive objects; only the first one found is used.
        TutorialHightlightBuoy[] highlights = Resources.FindObjectsOfTypeAll<TutorialHightlightBuoy>();
        TutorialHightlightBuoy hightlight = highlights != null && highlights.Length > 0 ? highlights[ 0 ] : null;
        if( hightlight != null )
        {
            m_highlightBuoy = hightlight;
            m_highlightBuoy.ShouldAveragePosition = true;
            m_highlightBuoy.MinDistWorld = 50f;
            // LegId always stays one ahead of m_currLeg: 0 before the start line and 1 once it is
            // passed.
            m_highlightBuoy.LegId = m_currLeg + 1;
            m_highlightBuoy.Show();
        }

        prefab = Resources.Load( "Prefabs/Tutorial/TutorialLegCollider" ) as GameObject;
        // The leg count comes from the gameplay level config, while the basin size comes from the
        // tutorial config.
        int numLegs = Singleton<GameplayManager>.Instance.LevelConfig.Course.Legs.Count;
        for( int i = 0; i < numLegs; i++ )
        {
            GameObject go = Object.Instantiate(prefab);
            LegCollision legCollider = go.GetComponent<LegCollision>();
            // Leg triggers are numbered from 1 and created disabled, so only the one enabled after
            // the start line is live.
            legCollider.Setup( LegCollision.Side.Bisection, i + 1, basinSize, _OnLegValidated );
            m_legColliders.Add( legCollider );
            legCollider.gameObject.SetActive( false );
        }

        base._StartScenario();
    }

    private void _OnStartLinePassed()
    {
        UnityEngine.Debug.Log( "Start" );

        m_currLeg = 0;
        Singleton<GameplayManager>.Instance.VerifyBuoysStates( m_currLeg, false, true, true );
        if( m_highlightBuoy != null )
        {
            m_highlightBuoy.LegId = m_currLeg + 1;
        }

        m_startlineCollider.gameObject.SetActive( false );
        // Needs at least one leg; with an empty course this index throws.
        m_legColliders[ 0 ].gameObject.SetActive( true );
    }

    private void _OnLegValidated()
    {
        UnityEngine.Debug.LogFormat( "Next leg ({0})", m_currLeg );

        m_currLeg++;
        if( m_highlightBuoy != null )
        {
            m_highlightBuoy.LegId = m_currLeg + 1;
        }

        Singleton<GameplayManager>.Instance.VerifyBuoysStates( m_currLeg, false, true, true );

        if( m_legColliders.Count > 0 )
        {
            // The list front always holds the trigger for the leg being sailed, so removing it
            // moves the next leg to the front.
            Object.Destroy( m_legColliders[ 0 ].gameObject );
            m_legColliders.RemoveAt( 0 );
            if( m_legColliders.Count > 0 )
            {
                m_legColliders[ 0 ].gameObject.SetActive( true );
            }
        }
    }

    protected override void _Reset()
    {
        int count = m_legColliders.Count;
        for( int i = 0; i < count; i++ )
        {
            Object.Destroy( m_legColliders[ i ].gameObject );
        }
        m_legColliders.Clear();
        Object.Destroy( m_startlineCollider );

        if( TutorialHightlightBuoy.Instance != null )
        {
            TutorialHightlightBuoy.Instance.Hide();
        }

        base._Reset();
    }
}
