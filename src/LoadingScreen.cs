/*
 * Drives the loading screen. Awake shows the China texture, and Start builds a hint from a
 * localised prefix and one randomly chosen localised hint. Callers push progress values from 0 to
 * 1 into the bar and reset it to zero between loads.
 */
using UnityEngine;

public class LoadingScreen : UISingletonScreen<LoadingScreen>
{
	#region setup
	[Header("-Setup-")]
	[SerializeField] private ClippedProgressBar progressBar;
	#endregion

	#region Screens
	[Header("-Textures-")]
	[SerializeField] private UITexture m_ScreenTexture;
	[SerializeField] private Texture2D m_WorldScreen;
	[SerializeField] private Texture2D m_ChinaScreen;
	#endregion

	#region internals
	[UILocalisation]
	[SerializeField] private string[] hintIdentifiers;
	[Multiline]
	[Header("-Internal-")]
	public string bindedHint = string.Empty;
	#endregion

	public override void Awake()
	{
		base.Awake();

		m_ScreenTexture.mainTexture = m_ChinaScreen;
	}

	public override void Start()
	{
		base.Start();

		string hintPrefix = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Hint_Prefix.ToString());

		// Integer Random.Range excludes its upper bound, so with 4 identifiers the index is 0 to
		// 3. The array needs at least one entry.
		bindedHint = hintPrefix + " " + LocalisationManager.Instance.GetLocalisation(hintIdentifiers[Random.Range(0, hintIdentifiers.Length)]);
	}

	public override void HideMenu()
	{
		base.HideMenu();
	}

	public void ResetLoadingProgress()
	{
		// This is the only path that lowers the bar without the reverse-progress error that
		// SetLoadingProgress logs.
		progressBar.SetValue(0);

		progressBar.ForceAnimationEnd();
	}

	public void SetLoadingProgress(float value)
	{
		// Both checks only log an error, and the value is still applied; for example, 1.2 is
		// passed to the bar unchanged.
		if (value < progressBar.value)
			DebugUtil.LogError("Did not expect loading progress to go in reverse! Is the calculation for loading progress going wrong at progress:" + progressBar.value + " attempted to assign progress:" + value);
		if (value > 1.0f)
			DebugUtil.LogError("Did not expect a loading progress value above 1! Is the calculation for loading progress wrong at progress:"+ progressBar.value + " attempted to assign progress:" + value);

		progressBar.SetValue(value);
	}

	protected override string m_ScreenName
	{
		get
		{
			return "Loading";
		}
	}
}
