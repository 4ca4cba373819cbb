/*
 * Six steps for this lesson, each setting legGate to 1 through 6 and calling the inherited
 * _OnPanelShown. They are drawn from three base classes: steps 1 and 4 build on StateTutoBuoys2,
 * steps 2 and 5 on StateTutoBuoys, and steps 3 and 6 on StateTutoBuoysSchool2_1. Step 4 also
 * schedules a coroutine that turns on the buoy highlight shortly after it starts.
 */
using UnityEngine;
using System.Collections;

public class StateTutoBuoysSchool5_1 : StateTutoBuoys2
{
    public StateTutoBuoysSchool5_1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}
    
    protected override void _StartScenario()
    {
        legGate = 1;
        _OnPanelShown();
    }
}

public class StateTutoBuoysSchool5_2 : StateTutoBuoys
{
    public StateTutoBuoysSchool5_2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}

    protected override void _StartScenario()
    {
        legGate = 2;
        _OnPanelShown();
    }
}

public class StateTutoBuoysSchool5_3 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool5_3(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}
    protected override void _StartScenario()
    {
        legGate = 3;
        _OnPanelShown();
    }
}

public class StateTutoBuoysSchool5_4 : StateTutoBuoys2
{
    public StateTutoBuoysSchool5_4(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}

    protected override void _StartScenario()
    {
        legGate = 4;

        // The coroutine runs on the manager's CoroutineProxy. Because it first waits 0.1 s, the
        // highlight is switched on only after this method and _OnPanelShown have returned.
        m_manager.CoroutineProxy.StartCoroutine(hackDisplayHighlight());

        _OnPanelShown();
    }
    private IEnumerator hackDisplayHighlight()
    {
		yield return new WaitForSeconds(0.1f);

		// FindObjectsOfTypeAll also returns inactive objects, which is what lets an inactive
		// highlight be found and activated. Only the first match is used, and nothing happens if
		// none exists.
		var highlightsBuoys = Resources.FindObjectsOfTypeAll<TutorialHightlightBuoy>();
		var highlightBuoys = highlightsBuoys != null && highlightsBuoys.Length > 0 ? highlightsBuoys[0] : null;
		if (highlightBuoys != null)
		{
			highlightBuoys.gameObject.SetActive(true);
		}
	}
}

public class StateTutoBuoysSchool5_5 : StateTutoBuoys
{
    public StateTutoBuoysSchool5_5(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}
    protected override void _StartScenario()
    {
        legGate = 5;
        _OnPanelShown();
    }
}

public class StateTutoBuoysSchool5_6 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool5_6(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}
    protected override void _StartScenario()
    {
        legGate = 6;
        _OnPanelShown();
    }
}
