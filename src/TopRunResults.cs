/*
 * Shows a weekly top-run result as a tap-driven sequence: intro, score panel, an animated count up
 * to the target score, then a complete view with the character's celebration or twitch, fireworks
 * and a medal model. OnPressed moves through the State values in order, and the score counter's
 * completion callback can also reach the complete view. ShowMenu with its three arguments must run
 * first, because it picks the focal controller that Update, DisplayCharacter and HideMenu all
 * read. While the screen is active, Update makes the character window follow the focal
 * controller's pose and replays the idle animation.
 */
using System.Collections;
using UnityEngine;

public class TopRunResults : UISingletonScreen<TopRunResults>
{
	/// <summary>
	/// The order of the values follows the taps: Intro, then Score, then Counting, then Complete,
	/// after which a tap hides the screen.
	/// </summary>
	private enum State
	{
		Intro,
		Score,
		Counting,
		Complete
	}

	[SerializeField]
	[Header("-= Intro Group =-")]
	private GameObject m_IntroGroup;

	[SerializeField]
	[Header("-= Score Group =-")]
	private GameObject m_ScoreGroup;

	[SerializeField]
	private BlurCounter m_ScoreLabel;

	[SerializeField]
	private UILabel m_WeekName;

	[SerializeField]
	private UILabel m_MedalName;

	[SerializeField]
	private TweenPosition m_InitialScoreTween;

	[SerializeField]
	private float m_CountingTime;

	[Header("-= Medal Models =-")]
	[SerializeField]
	private GameObject m_Platinum;

	[SerializeField]
	private GameObject m_Gold;

	[SerializeField]
	private GameObject m_Silver;

	[SerializeField]
	private GameObject m_Bronze;

	[SerializeField]
	private GameObject m_NoMedal;

	[SerializeField]
	[Header("-= Character Rendering =-")]
	private Transform m_FocalControllerRonaldo;

	[SerializeField]
	private Transform m_FocalControllerMiderel;

	[SerializeField]
	[Header("-= Particles =-")]
	private float m_HighScoreDuration;

	[SerializeField]
	private float m_ParticleDelayStep;

	[SerializeField]
	private ParticleSystem[] m_HighScoreParticles;

	[SerializeField]
	private GameObject m_MedalBurst;

	private Transform m_FocalController;

	private TweenPosition m_FocalPositionTween;

	private TweenScale m_FocalScaleTween;

	private int m_TargetScore;

	private int m_WeekNumber;

	private float m_AnimTimer;

	/// <summary>
	/// Holds the award key that is localised for the label and matched against the medal names;
	/// null or empty means no medal.
	/// </summary>
	private string m_medal;

	private GameObject m_medalInstance;

	private State m_State;

	protected override string m_ScreenName => "TopRunResultsInternal";

	/// <summary>
	/// CharacterIndex 1 uses the Ronaldo focal controller and any other index uses Miderel. Its
	/// tweens are disabled so the pose stays still until ShowCompleteScore plays them. The particle
	/// systems are stopped, hidden and parented to that controller so the fireworks move with the
	/// character.
	/// </summary>
	public void ShowMenu(int lTargetScore, int weekNumber, string AwardType)
	{
		base.ShowMenu();
		SingletonMonoBehaviour<User>.Instance.SetSetting("TopRunWeek", weekNumber);
		m_IntroGroup.SetActive(value: true);
		m_ScoreGroup.SetActive(value: false);
		m_TargetScore = lTargetScore;
		m_medal = AwardType;
		m_WeekNumber = weekNumber;
		m_FocalController = ((SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex != 1) ? m_FocalControllerMiderel : m_FocalControllerRonaldo);
		m_FocalPositionTween = m_FocalController.GetComponent<TweenPosition>();
		m_FocalScaleTween = m_FocalController.GetComponent<TweenScale>();
		m_FocalPositionTween.enabled = false;
		m_FocalScaleTween.enabled = false;
		DisplayCharacter(lShow: true);
		m_ScoreLabel.ShowValue(0);
		m_WeekName.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Week_X"), m_WeekNumber);
		if (!string.IsNullOrEmpty(AwardType))
		{
			m_MedalName.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("TopRunMag_Reward"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(AwardType));
		}
		else
		{
			m_MedalName.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("TopRunMag_Loser");
		}
		for (int i = 0; i < m_HighScoreParticles.Length; i++)
		{
			m_HighScoreParticles[i].Stop();
			m_HighScoreParticles[i].gameObject.SetActive(value: false);
			m_HighScoreParticles[i].transform.parent = m_FocalController;
		}
		m_State = State.Intro;
	}

	public override void HideMenu()
	{
		base.HideMenu();
		DisplayCharacter(lShow: false);
		if (m_medalInstance != null)
		{
			Object.Destroy(m_medalInstance);
		}
		StopCoroutine("StartFireworks");
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		UiInstance.m_MainCameraGO.SetActive(value: true);
		// Puts the focal controller back at the tweens' start pose so the next ShowMenu opens the
		// character window in the same place.
		m_FocalController.localPosition = m_FocalPositionTween.from;
		m_FocalController.localScale = m_FocalScaleTween.from;
		m_MedalBurst.SetActive(value: false);
	}

	public void StartCounting()
	{
		m_InitialScoreTween.enabled = false;
		m_InitialScoreTween.transform.localPosition = m_InitialScoreTween.to;
		m_State = State.Counting;
		// Stops any running fireworks before the count starts; 50 is passed through to the counter
		// unchanged.
		StopAllCoroutines();
		m_ScoreLabel.CountUp(0, m_TargetScore, m_CountingTime, ShowCompleteScore, 50);
	}

	/// <summary>
	/// Reached from a tap during counting or from the counter's callback; CompleteCountInstant
	/// makes the label show the final value in either case.
	/// </summary>
	private void ShowCompleteScore()
	{
		StopAllCoroutines();
		m_ScoreLabel.CompleteCountInstant(false);
		m_ScoreGroup.SetActive(value: true);
		if (!string.IsNullOrEmpty(m_medal))
		{
			m_FocalPositionTween.ResetToBeginning();
			m_FocalPositionTween.PlayForward();
			m_FocalScaleTween.ResetToBeginning();
			m_FocalScaleTween.PlayForward();
		}
		if (!string.IsNullOrEmpty(m_medal))
		{
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("Highscore");
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("HighscoreIdle");
			// The timer starts at minus the first animation's length, so Update re-queues the idle
			// only after that animation and one idle play have finished. For a 2 s celebration and
			// a 3 s idle, the timer starts at -2 and reaches 3 after 5 s.
			m_AnimTimer = SingletonMonoBehaviour<MiderelController>.Instance.AnimationTime("Highscore") * -1f;
			StartCoroutine("StartFireworks");
		}
		else
		{
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("HighscoreTwitch");
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("HighscoreIdle");
			m_AnimTimer = SingletonMonoBehaviour<MiderelController>.Instance.AnimationTime("HighscoreTwitch") * -1f;
		}
		// Switches from the main camera to the cutscene camera at depth 15. The mystery box is
		// shown with all its children hidden, so it only holds the medal that
		// CharacterTransitionComplete attaches.
		UiInstance.m_MainCameraGO.SetActive(value: false);
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = true;
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 15f;
		SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.SetActive(value: true);
		for (int i = 0; i < SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.childCount; i++)
		{
			SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.GetChild(i).gameObject.SetActive(value: false);
		}
		m_State = State.Complete;
	}

	public void CharacterTransitionComplete()
	{
		// Ignored until the complete view is reached. Award strings other than the four medal
		// names give no model.
		if (m_State != State.Complete)
		{
			return;
		}
		GameObject gameObject;
		switch (m_medal)
		{
		case "Bronze":
			gameObject = m_Bronze;
			break;
		case "Silver":
			gameObject = m_Silver;
			break;
		case "Gold":
			gameObject = m_Gold;
			break;
		case "Platinum":
			gameObject = m_Platinum;
			break;
		default:
			gameObject = null;
			break;
		}
		if (gameObject != null)
		{
			GameObject gameObject2 = Object.Instantiate(gameObject);
			// The copy is moved to layer 0 and kept in m_medalInstance so HideMenu can destroy it.
			// It is shifted 1.1 units along its own negative x axis after being attached.
			UIUtil.SetLayerRecursive(gameObject2, 0);
			m_medalInstance = gameObject2;
			Generic.ObjectAttach(gameObject2.transform, SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform);
			gameObject2.transform.Translate(-1.1f, 0f, 0f);
			gameObject2.SetActive(value: true);
			m_MedalBurst.SetActive(value: true);
		}
		else
		{
			m_medalInstance = null;
		}
	}

	private IEnumerator StartFireworks()
	{
		float lParticleDelayTotal = (float)m_HighScoreParticles.Length * m_ParticleDelayStep;
		// Starts the systems one after another, m_ParticleDelayStep apart; with four systems and a
		// 0.25 s step, the last one starts at 0.75 s.
		for (int i = 0; i < m_HighScoreParticles.Length; i++)
		{
			m_HighScoreParticles[i].gameObject.SetActive(value: true);
			m_HighScoreParticles[i].Play();
			yield return new WaitForSeconds(m_ParticleDelayStep);
		}
	}

	private void Update()
	{
		if (IsScreenActive)
		{
			SingletonMonoBehaviour<CharacterManager>.Instance.DisplayCharacterPosition(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y);
			m_AnimTimer += Time.deltaTime;
			// After each idle play, the timer resets to zero and the idle is queued again, so it
			// loops for as long as the screen is active.
			if (m_AnimTimer >= SingletonMonoBehaviour<MiderelController>.Instance.AnimationTime("HighscoreIdle"))
			{
				m_AnimTimer = 0f;
				SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("HighscoreIdle");
			}
		}
	}

	public void OnPressed()
	{
		switch (m_State)
		{
		// This tap only changes the state; the next tap starts the count.
		case State.Intro:
			m_State = State.Score;
			break;
		case State.Score:
			StartCounting();
			break;
		case State.Counting:
			ShowCompleteScore();
			break;
		case State.Complete:
			HideMenu();
			break;
		}
	}

	private void DisplayCharacter(bool lShow)
	{
		// Showing opens the character window at the focal controller's pose and plays the idle
		// animation at once. Hiding plays the front-end animation before closing the window.
		if (lShow)
		{
			SingletonMonoBehaviour<CharacterManager>.Instance.DisplayCharacterWindow(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y);
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("HighscoreIdle");
		}
		else
		{
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("FrontEnd");
			SingletonMonoBehaviour<CharacterManager>.Instance.StopDisplayCharacterWindow();
		}
	}
}
