/*
 * Screen named "InnerGoalsMenu" whose show, hide and finished-moving overrides only call the
 * MultiChildMenu base versions.
 */
using UnityEngine;

public class GoalsMenu : MultiChildMenu<GoalsMenu>
{
	protected override string m_ScreenName { get { return "InnerGoalsMenu"; } }

	public override void ShowMenu()
	{
		base.ShowMenu();
	}
	
	public override void HideMenu()
	{
		base.HideMenu();
	}
	
	protected override void _FinishedMovingCallback()
	{
		base._FinishedMovingCallback();
	}
}
