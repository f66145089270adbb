/*
 * Runs one game session as a scene-wide singleton. On enable it picks a windowed resolution. It
 * then posts to a server for the current day, falls back to SteamInterface stats when there is no
 * usable reply, awards rank for the previous day and shows the title screen. Static accessors and
 * entry points let other code read time and score, start, pause and restart a run, and report
 * kills, destructions and waves. During a run Update drives slow motion and ends the day, and
 * OnEndGame records achievements, uploads the score and prints the summary. State moves from hold
 * to waiting to active to ended, and delayed steps are scheduled by method name with Invoke and
 * CancelInvoke.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


/*  OFFICIAL DEVELOPER NOTES
 *
 *  - Always use Invoke and CancelInvoke to call From here. As it won't work with coroutines.
 *  
 */



public class GameManager 
	: MonoBehaviour 
{
	// constants
	#region CONSTANTS const__
	
	// private constants
	private const	int							GAME_VERSION							= 101;
	/// <summary>
	/// Seconds ServerHello waits for a reply when no valid cached day exists, and the rate Update
	/// uses to ease the time scale down when the game is not active.
	/// </summary>
	private const	float						SERVER_TIMEOUT							= 10.0f;
	
	/// <summary>
	/// END OF CONSTANTS
	/// </summary>
	#endregion
	
	#region VARIABLES
	
	// public - designer
	public			float						m_timeScaleOnKill						= 0.1f;							// factor for Lerp
	/// <summary>
	/// At 0.1, a full slowmo value of 1 takes 10 unscaled seconds to drain back to 0.
	/// </summary>
	public			float						m_timeScaleSpeed						= 0.1f;							// slowmo recovery rate per second
	/// <summary>
	/// OnKill divides the points scored by this value to get the slowmo amount. With 100, a
	/// 30-point kill gives 0.3, and only amounts above 0.099 trigger a freeze.
	/// </summary>
	public			float						m_timeScaleScore						= 100.0f;						// slowmo will last as many 1/100 frame as the score you made
	/// <summary>
	/// Also used as the HUD fade time for score panels and as the lifetime of the floating score
	/// text.
	/// </summary>
	public			float						m_comboTime								= 1.0f;							// time window in seconds to perform a kill before losing a combo
	/// <summary>
	/// Upper bound on how many unfinished challenges OnEndGame lists after a run.
	/// </summary>
	public			int							m_achievementsPerSession				= 3;
	/// <summary>
	/// Multiplies Wave.activeTimeLeft to give the wave-clear bonus in OnWaveClear.
	/// </summary>
	public			int							m_waveClearScore						= 1;
	/// <summary>
	/// 0 means no day is known. Set from the server reply or from the cached stat, it seeds the
	/// random sequence and names the day leaderboard: format "day0" turns 17 into "day17".
	/// </summary>
	public			int							m_dayID									= 0;
	/// <summary>
	/// Target of the form posts in ServerHello and ServerSetRecord.
	/// </summary>
	public			string						m_serverURL								= string.Empty;
	/// <summary>
	/// Indexed by combo divided by 5, clamped to the last clip.
	/// </summary>
	public			AudioClip[]					m_comboSound;
	public			GameObject					m_onStart;
	/// <summary>
	/// Plate for the local player's row. The next plate marks other players who updated their score
	/// in the last 600 seconds.
	/// </summary>
	public			Material					m_playerClientPlate;
	public			Material					m_playerActivePlate;
	/// <summary>
	/// Per-enemy counters matched by label string. OnEndGame checks the labels JET, RAPTOR,
	/// SCORPION and CARRIER for achievements.
	/// </summary>
	public			Count[]						m_count;
	
	// private - references
	private static	GameManager					s_me									= null;
	
	// private - data
	private			bool						m_showHUD								= true;
	/// <summary>
	/// Comparisons use &lt;= and &gt;=, so the numeric order of State values matters.
	/// </summary>
	private			State						m_gameState								= State.hold;
	/// <summary>
	/// Game version the server gives for the day. Scores are only uploaded and rank only computed
	/// when it equals GAME_VERSION.
	/// </summary>
	private			int							m_dayVersion							= 0;
	/// <summary>
	/// Start and end of the day as Unix seconds, from the server or the cached stats.
	/// </summary>
	private static	int							s_dayStartTime							= 0;
	private static	int							s_dayEndTime							= 0;
	/// <summary>
	/// Static fields outlive the scene reload done by Restart, so the black fade-in happens only on
	/// the first load and the first tip is always the first entry.
	/// </summary>
	private static	bool						s_firstScreen							= true;
	private static	bool						s_firstTip								= true;
	/// <summary>
	/// Keeps OnEndGame from sending a progress notification for the same achievement in two
	/// consecutive runs.
	/// </summary>
	private static	string						s_lastAchievementNotified				= string.Empty;
	/// <summary>
	/// Raw points. The final score is m_score * 100 + accuracy, and PrintScore divides by 100 for
	/// display.
	/// </summary>
	private			int							m_score									= 0;
	private			int							m_scoreBest								= 0;
	private			int							m_combo									= 0;
	private			int							m_comboBest								= 0;
	private			int							m_kills									= 0;
	private			int							m_shotsFired							= 0;
	private			int							m_shotsImpacted							= 0;
	/// <summary>
	/// Percentage captured at the first "baptized" event. OnEndGame compares it against 60.
	/// </summary>
	private			int							m_sniperAccuracy						= 0;
	private			int							m_minesDestroyed						= 0;
	private			int							m_rammed								= 0;
	private			int							m_negated								= 0;
	private			int							m_shredded								= 0;
	private			bool						m_armored								= false;
	private			bool						m_baptized								= false;
	private			bool						m_inevitable							= false;
	private			float						m_startTime								= 0.0f;
	/// <summary>
	/// Time.time deadline after which Update resets the combo to 0.
	/// </summary>
	private			float						m_nextCombo								= 0.0f;
	/// <summary>
	/// Amount OnKillFreeze adds to m_slowmo on its next call.
	/// </summary>
	private			float						m_nextSlowVal							= 1.0f;
	/// <summary>
	/// Slow-motion strength from 0 to 1. It is raised by OnKillFreeze and drained in Update.
	/// </summary>
	private			float						m_slowmo								= 0.0f;
	/// <summary>
	/// Held at 1 while active. Afterwards it drains over 30 unscaled seconds and steers the time
	/// scale toward a full stop.
	/// </summary>
	private			float						m_freezeTime							= 0.0f;
	/// <summary>
	/// Screen resolution at enable time, and the windowed resolution chosen from it.
	/// </summary>
	private			Resolution					m_nativeRes, m_winRes;
	private			string						m_endGameMessage						= string.Empty;
	/// <summary>
	/// Lines ending in newline. ShowGame splits them under RANK UPGRADE.
	/// </summary>
	private			string						m_rankUpdateMessages					= string.Empty;
	/// <summary>
	/// Live HUD elements, so score and combo can be rewritten in place instead of reprinted.
	/// </summary>
	private			HUDElement					m_HUDScore								= null;
	private			HUDElement					m_HUDCombo								= null;
	/// <summary>
	/// Unfinished challenges collected by UpdateAchievement during OnEndGame. The same call drains
	/// them.
	/// </summary>
	private			List<Achievement>			m_achievements							= new List<Achievement>();

	/// <summary>
	/// Filled in StartGame from a generator seeded with the day ID, so RandomRange yields the same
	/// sequence for every player on that day, provided the calls happen in the same order.
	/// </summary>
	private			int[]						m_randomNumber							= new int[1000];
	private			int							m_randomNumberIndex						= 0;

	/// <summary>
	/// END OF VARIABLES
	/// </summary>
	#endregion



	/// <summary>
	/// Global accessors.
	/// </summary>
	#region Global accessors (isActive, time, score, bulletsLayerMask, UILayerMask, shotsFired, shotsImpacted, systemTime, dayTimeLeft, dayTimeLeftNormalized, showHUD)
	
	public	static	bool	isActive				{	get { return s_me ? s_me.m_gameState == State.active && HUD.canPlay && !SteamInterface.steamOverlay : false; } }
	/// <summary>
	/// Seconds since StartGame. It is 0 in every state other than active.
	/// </summary>
	public	static	float	time					{	get { return	s_me && s_me.m_gameState == State.active ? Time.time - s_me.m_startTime : 0; } }
	public	static	int		score					{	get { return s_me ? s_me.m_score : 0; } }
	public	static	int		bulletsLayerMask		{	get { return 513; } }
	public	static	int		UILayerMask				{	get { return 32; } }

	/// <summary>
	/// Read and written by outside code. Writes are dropped when no instance exists.
	/// </summary>
	public static int shotsFired
	{		
		get 
		{ 
			return s_me ? s_me.m_shotsFired : 0; 
		} 
		
		set
		{
			if ( s_me )
				s_me.m_shotsFired = value;
		}
	}
	 
	
	public static int shotsImpacted
	{
		get 
		{ 
			return s_me ? s_me.m_shotsImpacted : 0; 
		} 
		
		set
		{
			if ( s_me )
				s_me.m_shotsImpacted = value;
		}
	}


	/// <summary>
	/// Whole seconds since the Unix epoch in UTC.
	/// </summary>
	public	static	int		systemTime				{	get { return ( int )( DateTime.UtcNow - new DateTime( 1970 , 1 , 1 ) ).TotalSeconds; } }
	/// <summary>
	/// Clamped, so it reads 0 once the day has ended rather than going negative.
	/// </summary>
	public	static	int		dayTimeLeft				{	get { int _dayTimeLeft = s_dayEndTime - systemTime; return _dayTimeLeft > 0 ? _dayTimeLeft : 0; } }
	/// <summary>
	/// Fraction of the day remaining. For a 86400-second day with 21600 seconds left this gives
	/// 0.25, and Sun.SetTime(1 - 0.25) places the sun at 0.75. It returns 0 when the length is not
	/// positive.
	/// </summary>
	public	static	float	dayTimeLeftNormalized	{	get { float _dayTimeLength = s_dayEndTime - s_dayStartTime; return _dayTimeLength > 0.001f ? dayTimeLeft / _dayTimeLength : 0; } }
	
	public	static	bool	showHUD
	{
		get { 
				if ( s_me )
					return s_me.m_showHUD;
				return true;
			} 
		
		set {
				// The assignment inside the condition stores the value, and the HUD is cleared
				// only when hiding.
				if ( s_me && ( s_me.m_showHUD = value ) == false )
					HUD.Clear();
			} 
	}

	
	/// <summary>
	/// EOF Global accessors
	/// </summary>
	#endregion


	
	private void OnEnable()
	{
		// Reassigned on every enable, so the most recently enabled instance serves all static
		// calls.
		s_me			= this;
		m_nativeRes		= Screen.currentResolution;
		
		// The web player keeps the current window size.
		if ( Application.isWebPlayer )
		{
			m_winRes.refreshRate	= 0;
			m_winRes.width			= Screen.width;
			m_winRes.height			= Screen.height;
		}
		else
		{
			m_winRes.refreshRate	= 0;
			
			// Picks the largest 16:9 size whose height is strictly below the native height. With a
			// native height of 1080 this gives 1280x720, since 1080 is not greater than 1080.
			if ( m_nativeRes.height > 1440 )
			{
				m_winRes.width		= 2560;
				m_winRes.height		= 1440;
			}
			else
			if ( m_nativeRes.height > 1080 )
			{
				m_winRes.width		= 1920;
				m_winRes.height		= 1080;
			}
			else
			if ( m_nativeRes.height > 720 )
			{
				m_winRes.width		= 1280;
				m_winRes.height		= 720;
			}
			else
			{
				m_winRes.width		= 854;
				m_winRes.height		= 480;
			}
		}

		// Volume is stored as steps 0 to 10. The default of 5 gives 0.5, the same scale
		// CycleVolume writes.
		AudioListener.volume = PlayerPrefs.GetInt( "volume" , 5 ) * 0.1f;
	}

	
	
	void Start()
	{
		// On the first load the screen starts black and ServerHello lifts it. After a reload the
		// sun is placed at once.
		if ( s_firstScreen )
		{
			CamController.GoBlack( true );
		}
		else
		{
			Sun.SetTime( 1.0f - dayTimeLeftNormalized );
		}

		if ( SteamInterface.steamInitialized )
		{

		}

		// Runs the day handshake. The state stays on hold, and StartGame refuses, until it
		// finishes.
		StartCoroutine( ServerHello() );
	}


	
	void OnApplicationQuit()
	{
	}



	void Update()
	{
		// Local copy of the static property for this frame.
		bool isActive = GameManager.isActive;
		
		// wait for slowmo to end
		if ( isActive )
		{
			// The 0.1 exponent makes small slowmo values bite hard. A slowmo of 0.01 gives
			// 0.01^0.1 ≈ 0.63, so the time scale becomes 1 - 0.9 * 0.63 ≈ 0.43 with the default
			// 0.1 target.
			Time.timeScale = Mathf.Lerp( 1.0f , m_timeScaleOnKill , Mathf.Pow( m_slowmo , 0.1f ) );			
			// Uses unscaled time so the decay is not slowed by the slow motion it controls.
			m_slowmo = Mathf.Clamp01( m_slowmo - Time.unscaledDeltaTime * m_timeScaleSpeed );
			// Keeps the freeze at full, so that after the run stops the slowdown always starts
			// from the same point.
			m_freezeTime = 1.0f;
	
			// Without the IsInvoking check, EndGame would run every frame during its 0.6 s delay.
			// Its CancelInvoke would keep pushing OnEndGame back, and the summary would never
			// appear.
			if ( dayTimeLeft < 1 && !IsInvoking( "OnEndGame" ) )
				EndGame( "DAY OVER" );
		}
		else
		if ( Time.timeScale > 0.001f )
		{
			// 1 divided by 30 per unscaled second, so a full freeze drains in 30 seconds.
			if ( m_freezeTime > 0.001f )
			{
				m_freezeTime -= Time.unscaledDeltaTime / 30.0f;
				
				if ( m_freezeTime < 0.001f )
					m_freezeTime = 0;
			}

			// The target goes from 0.02 at freeze 1 toward 0 as (1 - freeze)^2 grows. The current
			// scale eases toward it at 10 times the unscaled delta, so play crawls at about 0.02
			// and then fades to a stop.
			float _unscaledTimeScaleReduction = Mathf.Lerp( Time.timeScale , Mathf.Lerp( 0.02f , 0 , Mathf.Pow( 1.0f - m_freezeTime , 2 ) ) , Time.unscaledDeltaTime * SERVER_TIMEOUT );
			Time.timeScale = _unscaledTimeScaleReduction;
				
			// round to zero
			if ( _unscaledTimeScaleReduction < 0.001f )
				Time.timeScale = 0;
		}

		// combo
		BaseUnit _client = BaseUnit.client;
		
		// The combo lapses only while a run is active and the player unit exists.
		if ( _client && isActive && m_combo > 0 && m_nextCombo < Time.time )
			m_combo = 0;


		// test
		if ( Input.GetKeyDown( KeyCode.F2 ) )
		{
			// F2 jumps the sun to a random time, and H toggles the HUD through the property so
			// that hiding also clears it.
			Sun.SetTime( UnityEngine.Random.Range( 0 , 1.0f ) );
		}
		else
		if ( Input.GetKeyDown( KeyCode.H ) )
		{
			showHUD = !showHUD;
		}
	}


	/// <summary>
	/// Does nothing for achievements already unlocked. Below target, progress is queued for the
	/// end-of-run CHALLENGES list. At or above target, the achievement is unlocked. singleRun marks
	/// progress counted within one run, which OnEndGame never sends as stored progress.
	/// </summary>
	void UpdateAchievement( string achievementName , int progress , int target , bool singleRun = false )
	{
		// check if the achievement was already awarded in the past
		if ( SteamInterface.GetAchievement( achievementName ) )
			return;
		
		// update progress
		if ( progress < target )
		{
			Achievement _newAchievement = new Achievement();
			_newAchievement.name = achievementName;
			_newAchievement.progress = progress;
			_newAchievement.target = target;
			_newAchievement.singleRun = singleRun;
			m_achievements.Add( _newAchievement );
		}
		else
		// reward player
		{
			SteamInterface.SetAchievement( achievementName );
		}
	}

	
	
	/// <summary>
	/// Divides by 100 with two decimals: 12375 becomes "123.75".
	/// </summary>
	string PrintScore( int score ) { return ( score * 0.01f ).ToString( "0.00" ); }
	
	

	
	/// <summary>
	/// Networking.
	/// </summary>
	#region Networking
	
	IEnumerator ServerHello()
	{
		// Hold blocks StartGame until the handshake below has finished.
		m_gameState = State.hold;

		// we need to wait for Steam before we can request a new day
		while ( SteamInterface.initializing )
			yield return null;

		WWWForm _post = new WWWForm();
		_post.AddField( "getDay" , 1 );
		
		// Steam cached data
		int _dayID = SteamInterface.GetStat( "dayID" );
		// Values stored on the previous day change. They are used as the fallback and to detect a
		// new day.
		int _dayEndTime = SteamInterface.GetStat( "dayEndTime" );

		using ( WWW _request = new WWW( m_serverURL , _post ) )
		{
			// optional server wait time
			bool _needServerData = _dayID == 0 || _dayEndTime < systemTime;
			// Waits the full 10 seconds only when the cache is missing or expired, and otherwise 2
			// seconds. On timeout the reply is discarded unread.
			float _timeOut = Time.unscaledTime + ( _needServerData ? SERVER_TIMEOUT : 2.0f );

			while ( !_request.isDone && _timeOut > Time.unscaledTime )
				yield return null;
			
			if ( _request.isDone )
				ProcessServerMessage( _request );
		}

		// clear the steam cache before loading the leaderboards
		SteamInterface.Clear();

		// day version cached data
		if ( m_dayVersion < 1 )
		{
			// A version below 1 means the reply carried none, so the cached version is used.
			// Otherwise the new version is stored for later sessions.
			m_dayVersion = SteamInterface.GetStat( "dayGameVersion" );	
		}
		else
		{
			SteamInterface.ResetStat( "dayGameVersion" , m_dayVersion );
		}

		// revert to previous day (if server doesn't reply and steam cache is not stale)
		if ( m_dayID == 0 && _dayID != 0 && _dayEndTime > systemTime )
		{
			// The server gave no day, but the cached day has not ended yet, so all day fields are
			// restored from the cache.
			m_dayVersion = SteamInterface.GetStat( "dayGameVersion" );
			m_dayID = _dayID;
			s_dayEndTime = _dayEndTime;
			s_dayStartTime = SteamInterface.GetStat( "dayStartTime" );
			Debug.Log( "using day cached data!" );
		}

		// start the game !!!
		if ( m_dayID != 0 )
		{
			// compute player ranking
			if ( _dayID != m_dayID && m_dayVersion == GAME_VERSION )
			{
				// load last day scores
				if ( _dayID != 0 )
				{
					// This block only runs when the day differs from the cached one, which means
					// once per new day. The previous day's board is opened to find the player's
					// placement.
					string _lastDay = _dayID.ToString( "day0" );
					SteamInterface.FindLeaderboard( _lastDay , false );
					
					while ( SteamInterface.IsBusy() )
						yield return null;

					SteamInterface.DownloadScores( _lastDay , 0 , 0 , true );

					while ( SteamInterface.IsBusy() )
						yield return null;
				}

				SteamInterface.Score _lastDayScore = SteamInterface.GetScore( 0 );

				if ( _lastDayScore != null )
				{
					int _lastDayPosition = _lastDayScore.position;
					int _rankUpgrade;
					
					// Placement maps to a rank upgrade: 1st gives 100, 2nd to 10th give 25, 11th
					// to 100th give 5, and anything lower gives 1.
					if ( _lastDayPosition == 1 )
					{
						// FURIOUS!!!
						_rankUpgrade = 100;
						SteamInterface.SetAchievement( "furious" );
					}
					else
					if ( _lastDayPosition <= 10 )
					{
						// ELITE!
						_rankUpgrade = 25;
						SteamInterface.SetAchievement( "elite" );
					}
					else
					if ( _lastDayPosition <= 100 )
					{
						// in the Top100
						_rankUpgrade = 5;
					}
					else
					{
						// participation award
						_rankUpgrade = 1;
					}
					
					m_rankUpdateMessages += string.Format( "> FINISH THE DAY #{0} [+{1}]\n" , _lastDayPosition , _rankUpgrade );
					
					int _lastDayKills = SteamInterface.GetStat( "dayKills" );
					// Integer division happens before FloorToInt. 250 kills gives 2 extra ranks,
					// and 99 kills gives none.
					int _hundredKills = Mathf.FloorToInt( _lastDayKills / 100 );

					if ( _hundredKills > 0 )
					{
						_rankUpgrade += _hundredKills;
						m_rankUpdateMessages += "> " + _lastDayKills + " KILLS [+" + _hundredKills + "]\n";
					}

					// player statistics
					int _daysPlayed = SteamInterface.SetStat( "daysPlayed" , 1 );

					// achievements

					// veteran
					if ( !SteamInterface.GetAchievement( "veteran" ) )
					{
						if ( _daysPlayed >= 10 )
							SteamInterface.SetAchievement( "veteran" );
						else
							SteamInterface.SetAchievementProgress( "veteran" , _daysPlayed , 10 );
					}

					// SetStat's return value is used as the updated total for rank and kills.
					int _newRank = SteamInterface.SetStat( "rank" , _rankUpgrade );
					int _totalKills = SteamInterface.SetStat( "kills" , _lastDayKills );

					SteamInterface.FindLeaderboard( "ranking" , false );
					
					while ( SteamInterface.IsBusy() )
						yield return null;
					
					// Detail 0 is days played and detail 1 is total kills. ShowGame and
					// ShowRanking read them back in that order.
					int[] _rankDetails = new int[] { _daysPlayed , _totalKills };
					SteamInterface.UploadScore( "ranking" , _newRank , _rankDetails , _rankDetails.Length );
				}

				// store the new day so the above computations are done only once
				SteamInterface.ResetStat( "dayID" , m_dayID );
				// Storing the new day ID makes the rank block run only once per day. The per-day
				// counters are zeroed in the same pass.
				SteamInterface.ResetStat( "dayEndTime" , s_dayEndTime );
				SteamInterface.ResetStat( "dayStartTime" , s_dayStartTime );
				SteamInterface.ResetStat( "dayRuns" , 0 );
				SteamInterface.ResetStat( "dayRunTime" , 0 );
				SteamInterface.ResetStat( "dayKills" , 0 );
				SteamInterface.ResetStat( "dayScorpions" , 0 );
				SteamInterface.UploadStats();
			}
			
			// get today leaderboard results
			string _today = m_dayID.ToString( "day0" );
			// Opens today's board. ShowGame later lists the entries downloaded here.
			SteamInterface.FindLeaderboard( _today , true );
			
			while ( SteamInterface.IsBusy() )
				yield return null;
			
			SteamInterface.DownloadScores( _today , -3 , 3 , true );

			while ( SteamInterface.IsBusy() )
				yield return null;

			// The player's stored score for today becomes the best score to beat. It is 0 when
			// there is none.
			SteamInterface.Score _todayScore = SteamInterface.GetScoreUser();

			if ( _todayScore != null )
				m_scoreBest = _todayScore.score;
			else
				m_scoreBest = 0;
		}

		// we're done
		if ( s_firstScreen )
		{
			// The first handshake places the sun and lifts the black screen.
			Sun.SetTime( 1.0f - dayTimeLeftNormalized );
			CamController.GoBlack( false );
			s_firstScreen = false;
		}

		// start awaiting
		m_gameState = State.waiting;
		// Waiting lets StartGame begin a run.
		ShowGame();
	}

	
	
	/// <summary>
	/// Posts the final run figures. The reply goes through the same parser, so it can also update
	/// the day fields.
	/// </summary>
	IEnumerator ServerSetRecord( int rank , int score , int kills , int runTime , int runs )
	{		
		WWWForm _post = new WWWForm();
		_post.AddField( "setScore" , 1 );
		_post.AddField( "version" , GAME_VERSION );
		_post.AddField( "playerID" , SteamInterface.GetUserID().ToString() );
		_post.AddField( "playerName" , SteamInterface.GetUserName() );
		_post.AddField( "dayID" , m_dayID );
		_post.AddField( "rank" , rank );
		_post.AddField( "score" , score );
		_post.AddField( "kills" , kills );
		_post.AddField( "runTime" , runTime );
		_post.AddField( "runs" , runs );

		using ( WWW _request = new WWW( m_serverURL , _post ) )
		{
			float _timeOut = Time.unscaledTime + SERVER_TIMEOUT;
			
			while ( !_request.isDone && _timeOut > Time.unscaledTime )
				yield return null;
			
			if ( _request.isDone )
				ProcessServerMessage( _request );
		}
	}

	
	
	void Restart()
	{
		// Loads the next scene, wrapping around. With one scene it reloads itself, and static
		// fields keep their values.
		Application.LoadLevel( Application.levelCount > 0 ? ( Application.loadedLevel + 1 ) % Application.levelCount : 0 );
	}
	
	
	
	void QuitToDesktop()
	{
		Application.Quit();
	}

		
	
	/// <summary>
	/// The reply is a list of "key=value;" pairs. For "dayID=17;version=101;", m_dayID becomes 17
	/// and m_dayVersion becomes 101. Text after the last semicolon, pairs without "=", and unknown
	/// keys are ignored. On a request error nothing is changed.
	/// </summary>
	void ProcessServerMessage( WWW message )
	{
		if ( message.error != null )
		{
			Debug.Log( message.url + " ERROR:" + message.error );
			return;
		}
		

		Debug.Log( message.url + ":" + message.text );

		int		_start	= 0;
		int		_stop	= 0;
		string	_message	= message.text;
		
		while ( ( _stop = _message.IndexOf( ';' , _start ) ) > -1 )
		{
			string _keyValue = _message.Substring( _start , _stop - _start );
			int _keyIndex = _keyValue.IndexOf( '=' );

			if ( _keyIndex > -1 )
			{
				string _key = _keyValue.Substring( 0 , _keyIndex );
				string _value = _keyValue.Substring( _keyIndex + 1 );

				switch ( _key )
				{
					// A value that fails to parse sets the field to 0, which callers treat as
					// missing.
					case "dayID"		:	if ( !int.TryParse( _value , out m_dayID ) )				m_dayID			= 0;	break;
					case "dayEnd"		:	if ( !int.TryParse( _value , out s_dayEndTime ) )			s_dayEndTime	= 0;	break;
					case "dayStart"		:	if ( !int.TryParse( _value , out s_dayStartTime ) )			s_dayStartTime	= 0;	break;
					case "version"		:	if ( !int.TryParse( _value , out m_dayVersion ) )			m_dayVersion	= 0;	break;
				}
			}

			_start = _stop + 1;
		}
	}

	/// <summary>
	/// EOF Networking.
	/// </summary>
	#endregion


	
	/// <summary>
	/// Menus.
	/// </summary>
	#region Menus
	
	void OnEndGame()
	{
		// Ended blocks further EndGame, OnKill and OnDestroy handling.
		m_gameState = State.ended;
		
		// Run length in whole seconds.
		int		timer					= Mathf.RoundToInt( Time.time - m_startTime );
		// 30 hits out of 40 shots gives 75. With no shots fired it is 0.
		int		accuracy				= m_shotsFired > 0 ? Mathf.RoundToInt( ( float )m_shotsImpacted / m_shotsFired * 100 ) : 0;
		// Points shifted two decimal places with accuracy in the remainder: 123 points at 75%
		// gives 12375, shown as "123.75".
		int		score					= m_score * 100 + accuracy;
		// Upload needs a known day that matches the stored dayID (written by ServerHello on a new
		// day) and the expected game version.
		bool	scoreSubmissionEnabled	= m_dayID != 0 && m_dayID == SteamInterface.GetStat( "dayID" ) && m_dayVersion == GAME_VERSION;
		
		if ( scoreSubmissionEnabled )
		{
			// store achievements progress
			for ( int _i = 0 , _n = m_count.Length ; _i < _n ; _i++ )
			{
				Count _count = m_count[ _i ];
				// Labels with no kills this run are skipped.
				int _killed = _count.killed;

				if ( _killed < 1 )
					continue;
				
				// - achievements -
				
				switch ( _count.label )
				{
					// HOT PURSUIT - kill 10,000 jets
					case "JET" :
					{
						// SetStat adds this run's jets and returns the lifetime total compared
						// with 10000.
						UpdateAchievement( "ace" , SteamInterface.SetStat( "jets" , _killed ) , 10000 );
						break;
					}

					// AIR SUPERIORITY - kill 15 raptors in a single run
					case "RAPTOR" :
					{
						// Single-run progress uses only this run's count.
						UpdateAchievement( "airSuperiority" , _killed , 15 , true );
						break;
					}
					
					// WARTHOG - kill 100 scorpions in a single day
					case "SCORPION" :
					{
						// dayScorpions is zeroed by ServerHello on each new day, so this total is
						// per day.
						UpdateAchievement( "warthog" , SteamInterface.SetStat( "dayScorpions" , _killed ) , 100 );
						break;
					}

					// BATTLESHIP - destroy a carrier
					case "CARRIER" :
					{
						// Any carrier kill in the run unlocks it.
						SteamInterface.SetAchievement( "battleship" );
						break;
					}
				}
			}

			// MINE SWEEPER - destroy 25 mines in a single run
			if ( m_minesDestroyed > 0 )
				UpdateAchievement( "minesweeper" , m_minesDestroyed , 25 , true );
				
			// UNSTOPPABLE - ram 250 enemies
 			if ( m_rammed > 0 )
				UpdateAchievement( "unstoppable" , SteamInterface.SetStat( "rammed" , m_rammed ) , 250 );
				
			// NEGATOR - negate 500 bombers
			if ( m_negated > 0 )
				UpdateAchievement( "negator" , SteamInterface.SetStat( "negated" , m_negated ) , 500 );

			// SHREDDER - destroy 25 miners with missiles
			if ( m_shredded > 0 )
				UpdateAchievement( "shredder" , SteamInterface.SetStat( "shredded" , m_shredded ) , 25 );

			// LUDICROUS - score 50X in a single run
			if ( m_comboBest > 10 )
				UpdateAchievement( "ludicrous" , m_comboBest , 50 , true );

			// SNIPER - 60% accuracy (100 times)
			if ( m_sniperAccuracy >= 60 )
				UpdateAchievement( "sniper" , SteamInterface.SetStat( "sniped" , 1 ) , 100 );
			
			// BAPTIZED get both perfect bonus and sniper bonus in a single battle
			if ( m_baptized )
				SteamInterface.SetAchievement( "baptized" );

			// ARMORED not get damaged during a single battle
			if ( m_armored )
				SteamInterface.SetAchievement( "armored" );

			// INEVITABLE survive at least 1 minute after the core is depleted
			if ( m_inevitable )
				SteamInterface.SetAchievement( "inevitable" );
			
			// Per-day totals, zeroed by ServerHello on each new day.
			int _dayRuns = SteamInterface.SetStat( "dayRuns" , 1 );
			int _dayRunTime = SteamInterface.SetStat( "dayRunTime" , timer );

			// RELENTLESS play 1 hour in a single day
			if ( _dayRunTime > 3600 )
				SteamInterface.SetAchievement( "relentless" );
			
			int _dayKills = SteamInterface.SetStat( "dayKills" , m_kills );
			int _rank = SteamInterface.GetStat( "rank" );

			// Detail layout: rank, day kills, day run time, upload time. ShowGame reads details 0,
			// 1 and 3.
			int[] _day = new int[] { _rank , _dayKills , _dayRunTime , systemTime };
			// Uploads the higher of this score and the best, so the day entry never goes down.
			SteamInterface.UploadScore( m_dayID.ToString( "day0" ) , score > m_scoreBest ? score : m_scoreBest , _day , _day.Length );
			SteamInterface.UploadStats();
			
			StartCoroutine( ServerSetRecord( _rank , score > m_scoreBest ? score : m_scoreBest , _dayKills , _dayRunTime , _dayRuns ) );
		}
		
		HUD.Clear();
		
		if ( m_endGameMessage.Length > 0 )
		{
			HUD.PrintBig( m_endGameMessage );
			HUD.NewLine();
		}
		
		// Raises the local best so the summary compares correctly. ServerHello reloads it after a
		// restart.
		if ( score > m_scoreBest )
		{
			m_scoreBest = score;
			HUD.Print( "NEW BEST SCORE!" );
			HUD.PrintBig( PrintScore( score ) );
		}
		else
		{
			if ( m_scoreBest > 0 )
			{
				HUD.Print( "SCORE / BEST" );
				HUD.PrintBig( string.Format( "{0} / {1}" , PrintScore( score ) , PrintScore( m_scoreBest ) ) );
			}
			else
			{
				HUD.Print( "SCORE" );
				HUD.PrintBig( PrintScore( score ) );
			}
		}
		
		
		HUD.NewLine();
		HUD.Print( "KILLS" );
		HUD.PrintBig( m_kills.ToString() );

		// Format "> {1} {0}S" turns 3 JET kills into "> 3 JETS".
		for ( int _i = 0 , _n = m_count.Length ; _i < _n ; _i++ )
		{
			Count _count = m_count[ _i ];
			int _killed = _count.killed;
			
			if ( _killed > 0 )
				HUD.Print( string.Format( _killed > 1 ? "> {1} {0}S" : "> {1} {0}" , _count.label , _killed ) );
		}
		

		HUD.NewLine();
		HUD.Print( "TIME" );
		// 125 seconds prints as "02:05".
		HUD.PrintBig( string.Format( "{0:00}:{1:00}" , timer / 60 , timer % 60 ) );
		
		if ( m_shotsFired > 0 )
		{
			HUD.NewLine();
			HUD.Print( "ACCURACY" );
			HUD.PrintBig( string.Format( "{0}%" , accuracy.ToString() ) );
		}
		

		// show player challenges
		if ( m_achievements.Count > 0 )
		{
			HUD.NewLine();
			HUD.Print( "CHALLENGES" );

			// Shows up to m_achievementsPerSession challenges picked at random. Each shown entry
			// is removed, so none repeats.
			int _achievementsPerSession = m_achievementsPerSession;
			int _wasNotified			= 1;
			
			while ( m_achievements.Count > 0 && _achievementsPerSession > 0 )
			{
				int _index			= UnityEngine.Random.Range( 0 , m_achievements.Count );
				Achievement _achievement	= m_achievements[ _index ];
				
				HUD.Print( string.Format( "> {1} [{2} / {3}]" , SteamInterface.GetAchievementName( _achievement.name ) , SteamInterface.GetAchievementDesc( _achievement.name ) , _achievement.progress , _achievement.target ).ToUpper() );

				// store achievement progress
				if ( _wasNotified > 0 && !_achievement.singleRun && _achievement.name != s_lastAchievementNotified )
				{
					// At most one stored-progress notification per run, and not for the
					// achievement notified after the previous run.
					SteamInterface.SetAchievementProgress( _achievement.name , _achievement.progress , _achievement.target );
					_wasNotified = 0;
					s_lastAchievementNotified = _achievement.name;
				}

				m_achievements.RemoveAt( _index );

				_achievementsPerSession--;
			}
		}

		if ( !scoreSubmissionEnabled )
		{
			HUD.NewLine();
			// Also shown when the day is unknown or does not match, not only on a version
			// mismatch.
			HUD.Print( "WARNING: CANNOT UPLOAD SCORE - WRONG VERSION" ).blink = true;
		}

		HUD.NewLine();
		// The button restarts the scene. PauseGame does the same once the run has ended.
		HUD.PrintBig( "RESTART [ESC]" ).MakeButton( delegate() { Restart(); } );
	}
	
	
	
	/// <summary>
	/// Adds the points, forwards them to the player and the wave, and then either opens a new score
	/// panel or rewrites the existing one. Fade keeps the panel visible for the combo window.
	/// </summary>
	void OnPlayerScore( BaseUnit player , int scored , int scoredRaw = 0 )
	{
		m_score += scored;
		
		if ( player )
			player.OnScore( scored , scoredRaw );
		
		Wave.Score( scored , scoredRaw );
		
		if ( !m_showHUD )
			return;
		
		if ( !HUD.isActive )
		{
			HUD.Clear();
			HUD.Fade( m_comboTime );
			HUD.Print( "SCORE" );
			m_HUDScore = HUD.PrintBig( m_score.ToString() );
		}
		else
		if ( m_HUDScore )
		{
			HUD.Fade( m_comboTime );
			m_HUDScore.text = m_score.ToString();
		}
	}


	
	void OnPlayerCombo()
	{
		// Pre-increment, so the new combo is compared with the best.
		if ( ( ++m_combo ) > m_comboBest )
			m_comboBest = m_combo;
		
		// Each kill pushes the combo deadline forward by the combo window.
		m_nextCombo = Time.time + m_comboTime;
		
		if ( m_comboSound.Length > 0 )
		{
			// Combo 7 with three clips picks index 1, and combo 12 picks min(2, 2) = 2.
			AudioClip _comboSound = m_comboSound[ Mathf.Min( m_combo / 5 , m_comboSound.Length - 1 ) ];
		
			if ( _comboSound )
				HUD.PlaySound( _comboSound );
		}

		// combo HUD
		if ( m_combo > 1 && m_showHUD )
		{
			if ( m_HUDCombo )
			{
				// Format "0X" turns 4 into "4X".
				m_HUDCombo.text = m_combo.ToString( "0X" );
			}
			else
			{
				// A combo panel is only appended below an open score panel.
				if ( m_HUDScore )
				{
					HUD.NewLine();
					HUD.Print( "COMBO" );
					m_HUDCombo = HUD.PrintBig( m_combo.ToString( "0X" ) );
				}
			}
		}
	}
	
	

	void OnKillFreeze()
	{
		// Clamped, so stacked freezes cannot exceed full slowdown.
		m_slowmo = Mathf.Clamp01(m_slowmo + m_nextSlowVal );
	}

	
	
	void OnWaveClear()
	{
		BaseUnit _client = BaseUnit.client;
		
		// No bonus when the player unit is missing or dead, and then the wave is not cleared here
		// either.
		if ( _client == null || _client.isDead )
			return;
		
		// 7.6 seconds left times 1 gives 7 points.
		int _waveClear = Mathf.FloorToInt( Wave.activeTimeLeft * m_waveClearScore );
		
		if ( _waveClear > 0 )
		{
			OnPlayerScore( _client , _waveClear );
			// Format "WAVE CLEAR\n+0" with 7 prints "+7". The text is placed halfway between the
			// player and the aim point for 3 seconds.
			HUD.PrintWorld( _waveClear.ToString( "WAVE CLEAR\n+0" ) , Vector3.Lerp( _client.position , _client.aimPos , 0.5f ) , 3.0f );
		}
		
		Wave.Clear();

	}


	
	void ShowMenu()
	{
		HUD.Clear();
		HUD.Print( "MENU" );
		
		HUD.PrintBig( "RESUME [ESC]" ).MakeButton( delegate() { ShowGame(); } );
		HUD.PrintBig( "CONTROLS" ).MakeButton( delegate() { ShowControls(); } );
		HUD.PrintBig( "OPTIONS" ).MakeButton( delegate() { ShowOptions(); } );
		HUD.PrintBig( "RANKING" ).MakeButton( delegate() { StartCoroutine( ShowRanking() ); } );
		HUD.PrintBig( "CREDITS" ).MakeButton( delegate() { ShowCredits(); } );
		
		// Quit is only offered in standalone builds.
		if ( !Application.isWebPlayer && !Application.isEditor )
			HUD.PrintBig( "QUIT" ).MakeButton( delegate() { QuitToDesktop(); } );
	}
	
	
	
	void ShowGame()
	{
		HUD.Clear();
		
		// The title screen is drawn only in hold or waiting. During or after a run this just
		// clears the HUD.
		if ( m_gameState <= State.waiting )
		{
			HUD.PrintBig( "FURIOUS ANGELS" );
			// Format "VERSION 0.00" turns 1.01 into "VERSION 1.01".
			HUD.Print( 1.01f.ToString( "VERSION 0.00" ) );

			// Only one warning is printed: a SteamInterface failure comes first, then a version
			// mismatch, then an unreachable server.
			if ( m_dayID == 0 || m_dayVersion != GAME_VERSION || !SteamInterface.initialized )
			{
				HUD.NewLine();

				if ( !SteamInterface.initialized )
				{
					HUD.Print( "WARNING: STEAM CANNOT INITIALIZE" ).blink = true;
				}
				else
				{
					if ( m_dayVersion != GAME_VERSION )
						HUD.Print( "WARNING: WRONG GAME VERSION - CHECK FOR UPDATES" ).blink = true;
					else
						HUD.Print( "WARNING: SERVER UNREACHABLE" ).blink = true;
				}
			}

			if ( m_rankUpdateMessages.Length > 0 )
			{
				HUD.NewLine();
				HUD.PrintBig( "RANK UPGRADE" );
				
				// The trailing newline is trimmed so Split yields no empty last line.
				string[] _detail = m_rankUpdateMessages.TrimEnd( '\n' ).Split( '\n' );
				
				for ( int _i = 0 , _n = _detail.Length ; _i < _n ; _i++ )
					HUD.Print( _detail[ _i ] );
			}

			// print leaderboard stats
			int _scores = SteamInterface.scores;
			
			if ( _scores > 0 )
			{
				HUD.NewLine();
				// The loaded board may be "ranking" after ShowRanking, or today's board after
				// ServerHello. The detail layouts differ, so they are read differently.
				bool _hasRank = SteamInterface.leaderboardName == "ranking";
				int _now = systemTime;
				ulong _steamClientID = SteamInterface.GetUserID();
				
				for ( int _i = 0 ; _i < _scores ; _i++ )
				{
					SteamInterface.Score _score = SteamInterface.GetScore( _i );
					
					if ( _score == null )
						continue;
					
					HUDElement _playerE = HUD.PrintPlayer( string.Format( "#{0} {1}" , _score.position , SteamInterface.GetUserName( _score.playerID ) ).ToUpper() );
					
					if ( _playerE )
					{
						if ( _hasRank )
						{
							_playerE.textB = _score.score.ToString( "RANK 0" );
							int _daysPlayed = _score.GetDetail( 0 );
							int _totalKills = _score.GetDetail( 1 );
							string _playerDetails = _daysPlayed.ToString( _daysPlayed == 1 ? "0 DAY" : "0 DAYS" );
							_playerDetails += _totalKills.ToString( _totalKills == 1 ? " | 0 KILL" : " | 0 KILLS" );
							_playerE.textC = _playerDetails;
						}
						else
						{
							_playerE.textB = PrintScore( _score.score );
							_playerE.textC = string.Format( "RANK {0} | {1} KILLS" , _score.GetDetail( 0 ) , _score.GetDetail( 1 ) );
						}

						// Detail 3 is the upload time written by OnEndGame.
						int _lastUpdate = _score.GetDetail( 3 );
						
						if ( _score.playerID == _steamClientID )
						{
							_playerE.textColor = Color.white;
							_playerE.SetPlateMaterial( m_playerClientPlate );
						}
						else
						if ( _lastUpdate + 600 > _now ) 
						{
							_playerE.SetPlateMaterial( m_playerActivePlate );
						}
					}
				}
			}
			else
			{
				// With no downloaded entries, the player's own stats are shown instead.
				int _rank = SteamInterface.GetStat( "rank" );
				
				HUD.NewLine();
				HUDElement _clientE = HUD.PrintPlayer( SteamInterface.GetUserName().ToUpper() );
				
				if ( _clientE )
				{
					_clientE.textB = _rank.ToString( "RANK 0" );
					int _daysPlayed = SteamInterface.GetStat( "daysPlayed" );
					int _totalKills = SteamInterface.GetStat( "kills" );
					string _playerDetails = _daysPlayed.ToString( _daysPlayed == 1 ? "0 DAY" : "0 DAYS" );
					_playerDetails += _totalKills.ToString( _totalKills == 1 ? " | 0 KILL" : " | 0 KILLS" );
					_clientE.textC = _playerDetails;
					_clientE.textColor = Color.white;
					_clientE.SetPlateMaterial( m_playerClientPlate );
				}
			}

			// show lead ETA + rank timer
			int _dayTimeLeft = dayTimeLeft;
			
			if ( _dayTimeLeft > 0 )
			{
				HUD.NewLine();
				HUD.Print( "NEW DAY AND RANK UPGRADE IN" );
				HUDElement _etaHUD = HUD.PrintBig( string.Empty );
				
				if ( _etaHUD )
				{
					// The added HUDTimer counts down to the end of the day in unscaled time.
					HUDTimer _timerHUD = _etaHUD.gameObject.AddComponent< HUDTimer >();
					
					if ( _timerHUD )
					{
						_timerHUD.m_text = _etaHUD.m_text;
						_timerHUD.m_endTime = Time.unscaledTime + dayTimeLeft;
					}
				}
			}
			
			HUD.NewLine();
			HUD.Print( "[MOUSE R | UP, W | STICK UP]" ).blink = true;
			HUD.PrintBig( "TO LAUNCH" ).blink = true;
			
			HUD.NewLine();
			string[] _tips = new string[]{ "Hold fire to repair" , "Hold fire to reload missiles" , "The miner has a weak spot" , "Disable the carrier cannon" , "Missiles can be destroyed" , "stay close to the mothership" };
			// The first title screen always shows the first tip, and later ones pick at random.
			HUD.Print( string.Format( "[TIP] {0}" , _tips[ s_firstTip ? 0 : UnityEngine.Random.Range( 0 , _tips.Length ) ].ToUpper() ) );
			s_firstTip = false;
		}
	}
	
	
	
	void ShowControls()
	{
		HUD.Clear();
		HUD.Print( "CONTROLS" );
			
		HUD.NewLine();
		HUD.PrintBig( "MOUSE" );
		HUD.Print( "[MOUSE R] TO THRUST" );
		HUD.Print( "[MOUSE L] TO FIRE" );
		
		HUD.NewLine();
		HUD.PrintBig( "GAMEPAD/JOYSTICK" );
		HUD.Print( "[LEFT STICK, JOYSTICK] TO THRUST" );
		HUD.Print( "[A, JOY 0] TO FIRE" );
		HUD.Print( "[B, JOY 1] FOR MENU" );
		
		HUD.NewLine();
		HUD.PrintBig( "KEYBOARD" );
		HUD.Print( "[WASD, ARROWS] TO THRUST" );
		HUD.Print( "[SPACE, Z] TO FIRE" );
		
		HUD.NewLine();
		HUD.PrintBig( "MENU" ).MakeButton( delegate() { ShowMenu(); } );
	}
	

	
	void ShowOptions()
	{
		HUD.Clear();
		HUD.Print( "OPTIONS" );
		
		// Resolution cycling is offered only in standalone builds, matching the guard in
		// CycleResolution.
		if ( !Application.isEditor && !Application.isWebPlayer )
		{
			HUDElement _screen = HUD.PrintBig( GetResolution() );
			
			// The closure captures the element so the button can rewrite its own label.
			if ( _screen )
				_screen.MakeButton( delegate() { CycleResolution( _screen ); } );
		}
		
		HUDElement _quality = HUD.PrintBig( GetQuality() );
		
		if ( _quality )
			_quality.MakeButton( delegate() { CycleQuality(); _quality.text = GetQuality(); } );
		
		HUDElement _pp = HUD.PrintBig( CamController.GetPostProcess() );
		
		if ( _pp )
			_pp.MakeButton( delegate() { CamController.CyclePostProcess(); _pp.text = CamController.GetPostProcess(); });

		HUDElement _sound = HUD.PrintBig( GetVolume() );
		
		if ( _sound )
			_sound.MakeButton( delegate() { CycleVolume(); _sound.text = GetVolume(); } );
		
		HUDElement _music = HUD.PrintBig( Music.GetVolume() );
		
		if ( _music )
			_music.MakeButton( delegate() { Music.CycleVolume(); _music.text = Music.GetVolume(); } );
		
		HUDElement _cameraShake = HUD.PrintBig( CamController.GetCamShake() );
		
		if ( _cameraShake )
			_cameraShake.MakeButton( delegate() { CamController.CycleCamShake(); _cameraShake.text = CamController.GetCamShake(); } );

		HUD.PrintBig( "MENU" ).MakeButton( delegate() { ShowMenu(); } );
	}
	
	
	
	void ShowCredits()
	{
		// A static credits page whose only button returns to the menu.
		HUD.Clear();
		HUD.PrintBig( "FURIOUS ANGELS" );
		HUD.Print( "> A game by Alex Carter" );
		HUD.Print( "> Music by Sam Rivers" );
		HUD.Print( "> 2D Art by Chris Dale" );
		
		HUD.NewLine();
		HUD.PrintBig( "TESTING" );
		HUD.Print( "> Pat Quinn" );
		HUD.Print( "> Robin Hale" );
		HUD.Print( "> Jamie Stone" );
		HUD.Print( "> Chris Dale" );
		HUD.Print( "> Taylor Reed" );
		HUD.Print( "> Drew Ellis" );
		HUD.Print( "> Sam Rivers" );
		HUD.Print( "> Casey Brooks" );
		HUD.Print( "> Kestrel" );
		
		HUD.NewLine();
		HUD.PrintBig( "MENU" ).MakeButton( delegate() { ShowMenu(); } );
	}
	
	
	
	IEnumerator ShowRanking()
	{

		// Started as a coroutine from the menu button, since each leaderboard step has to finish
		// before the next.
		SteamInterface.FindLeaderboard( "ranking" , false );
		
		while ( SteamInterface.IsBusy() )
			yield return null;
		
		SteamInterface.DownloadScores( "ranking" , -2 , 3 , true );
		
		while ( SteamInterface.IsBusy() )
			yield return null;
		
		// print leaderboard stats
		HUD.Clear();
		// The entries have already been loaded by the two waits above.
		int _scores = SteamInterface.scores;
		
		if ( _scores > 0 )
		{
			ulong _steamClientID = SteamInterface.GetUserID();
			
			for ( int _i = 0 ; _i < _scores ; _i++ )
			{
				SteamInterface.Score _score = SteamInterface.GetScore( _i );
				
				if ( _score == null )
					continue;
				
				HUDElement _playerE = HUD.PrintPlayer( string.Format( "#{0} {1}" , _score.position , SteamInterface.GetUserName( _score.playerID ) ).ToUpper() );
				
				if ( _playerE )
				{
					_playerE.textB = _score.score.ToString( "RANK 0" );
					int _daysPlayed = _score.GetDetail( 0 );
					int _totalKills = _score.GetDetail( 1 );
					string _playerDetails = _daysPlayed.ToString( _daysPlayed == 1 ? "0 DAY" : "0 DAYS" );
					_playerDetails += _totalKills.ToString( _totalKills == 1 ? " | 0 KILL" : " | 0 KILLS" );
					_playerE.textC = _playerDetails;
					
					if ( _score.playerID == _steamClientID )
					{
						_playerE.textColor = Color.white;
						_playerE.SetPlateMaterial( m_playerClientPlate );
					}
				}
			}
		}

		HUD.NewLine();
		HUD.PrintBig( "MENU" ).MakeButton( delegate() { ShowMenu(); } );
	}

	/// <summary>
	/// EOF Menus.
	/// </summary>
	#endregion

	
	
	#region Settings
	
	int GetNextWinH()
	{
		// The next windowed height after the current one: 720 to 1080 to 1440, wrapping to 480 at
		// 1440 or at the native height. With a native height of 1080 and a window 720 high, it
		// returns 1080, which CycleResolution turns into fullscreen.
		int winH = Screen.height;
		
		if ( winH >= m_nativeRes.height )
			return 480;
		
		if ( winH >= 1440 )
			return 480;
		
		if ( winH >= 1080 )
			return 1440;
		
		if ( winH >= 720 )
			return 1080;
		
		return 720;
	}
	
	
	string GetResolution()
	{
		if ( Screen.fullScreen )
			return "RESOLUTION:FULLSCREEN";
		
		return string.Format( "RESOLUTION:{0}x{1}" , Screen.width , Screen.height );
	}
	
	
	
	void CycleResolution( HUDElement updateText = null )
	{
		if ( Application.isEditor || Application.isWebPlayer )
			return;
		
		// windowed mode
		if ( Screen.fullScreen )
		{
			// Leaving fullscreen always drops to the smallest window.
			int _width = 854;
			int _height = 480;
			
			Screen.SetResolution( _width , _height , false );
			
			if ( updateText )
				updateText.text = string.Format( "RESOLUTION:{0}x{1}" , _width , _height );
		}
		else
		{
			int _winH = GetNextWinH();
			
			// fullscreen
			if ( _winH >= m_nativeRes.height  )
			{
				Screen.SetResolution( m_nativeRes.width , m_nativeRes.height , true );
				
				if ( updateText )
					updateText.text = "RESOLUTION:FULLSCREEN";
			}
			else
			{
				// 16:9 width: a height of 720 gives ceil(1279.44) = 1280.
				int _winW = Mathf.CeilToInt( _winH * 1.777f );
				
				Screen.SetResolution( _winW , _winH , false );
				
				if ( updateText )
					updateText.text = string.Format( "RESOLUTION:{0}x{1}" , _winW , _winH );
			}
		}
	}
	
	
	string GetQuality()
	{
		return QualitySettings.names[ QualitySettings.GetQualityLevel() ];
	}
	
	
	void CycleQuality()
	{
		int _levels = QualitySettings.names.Length;
		
		// Wraps from the last quality level back to the first.
		QualitySettings.SetQualityLevel( ( QualitySettings.GetQualityLevel() + 1 ) % _levels , true );
	}

	
	string GetVolume()
	{
		int _volume = Mathf.RoundToInt( AudioListener.volume * 100 );
		
		return _volume > 0 ? string.Format( "SOUND:{0}%" , _volume ) : "SOUND:OFF";
	}
	

	void CycleVolume()
	{
		// Steps of 10% that wrap from 100% to off: 1.0 gives (10 + 1) % 11 = 0.
		int _volume = ( Mathf.RoundToInt( AudioListener.volume * 10 ) + 1 ) % 11;
		
		if ( _volume > 0 )
			HUD.PlaySound( null ); // feedback sound
		
		AudioListener.volume = _volume * 0.1f;
		// Saved in the same 0 to 10 scale that OnEnable reads.
		PlayerPrefs.SetInt( "volume" , _volume );
	}	
	
	/// <summary>
	/// EOF Settings.
	/// </summary>
	#endregion
	

	
	/// <summary>
	/// Global public functions.
	/// </summary>
	#region Global public functions (EndGame, PrintWarning, OnEvent, RandomRange, StartGame, RestartGame, PauseGame, OnDestroy, OnKill, CountKill, CountWave, PrintWave)

	public void EndGame( string message )
	{
		// Once ended, further calls do nothing.
		if ( m_gameState >= State.ended )
			return;
		
		// A full slowmo amount, so the freeze at game end maxes out the slowdown.
		m_nextSlowVal = 1.0f;
		
		CancelInvoke( "OnKillFreeze" );
		Invoke( "OnKillFreeze" , 0.16f );

		m_endGameMessage = message;
		
		CancelInvoke( "OnEndGame" );
		// The summary appears after 0.6 seconds. Update's IsInvoking check looks for this same
		// method name.
		Invoke( "OnEndGame" , 0.6f );
		
		HUD.Clear();
	}
	
	
	
	public void PrintWarning( string message )
	{
		// Warnings appear only during an active run with the HUD shown, and never for empty text.
		if ( m_gameState != State.active || message.Length < 1 || !m_showHUD )
			return;
		
		HUD.Clear();
		HUD.Fade( 3 );
		HUD.Print( "WARNING" );
		HUD.PrintBig( message );
	}
	
	
	
	public void OnEvent( string label )
	{
		// Events only count during an active run.
		if ( m_gameState != State.active || label.Length < 1 )
			return;
		
		if ( label == "armored" )
		{
			m_armored = true;
		}
		else if ( label == "inevitable" )
		{
			m_inevitable = true;
		}
		else if ( label == "baptized" )
		{
			if ( !m_baptized )
			{
				// The accuracy is captured once, at the first "baptized" event of the run.
				m_sniperAccuracy = Mathf.RoundToInt( ( float )s_me.m_shotsImpacted / s_me.m_shotsFired * 100 );

				HUD.Clear();
				HUD.Fade( m_comboTime );
				HUD.Print( "ACCURACY" );
				HUD.PrintBig( string.Format( "{0}%" , m_sniperAccuracy.ToString() ) );
			}

			m_baptized = true;
		}
	}
	
	
	
	public	static	int RandomRange( int min , int max )	
	{
		// Steps through the 1000 seeded values, with the index wrapping. The values are
		// non-negative because StartGame draws them from 0 up to Int32.MaxValue.
		int length = s_me ? s_me.m_randomNumber.Length : 0;

		// error
		if ( length < 1 )
		{
			Debug.Log( "WARNING: there are no seeded numbers." );
			return UnityEngine.Random.Range( min , max );
		}

		int _seed = s_me.m_randomNumber[ s_me.m_randomNumberIndex ];
		s_me.m_randomNumberIndex = ( s_me.m_randomNumberIndex + 1 ) % length;

		// no random
		int _randomSpan = max - min;

		if ( _randomSpan == 0 )
			return min;

		// negative
		if ( _randomSpan < 0 )
			return max + _seed % -_randomSpan;

		// positive range
		return min + _seed % _randomSpan;
	}
	
	
	
	public static bool StartGame()
	{
		// Refused during the handshake, when the HUD blocks play, or after the run has ended.
		if ( s_me == null || s_me.m_gameState == State.hold || !HUD.canPlay )
			return false;
		
		if ( s_me.m_gameState >= State.ended )
			return false;
		
		// Only the call from waiting sets up a run. Later calls while active just clear the HUD,
		// which resumes from the menu.
		if ( s_me.m_gameState == State.waiting )
		{
			s_me.m_gameState = State.active;
			s_me.m_startTime = Time.time;
			
			// seeding random
			UnityEngine.Random.seed = s_me.m_dayID;
			
			for ( int i = 0 , _n = s_me.m_randomNumber.Length ; i < _n ; i++ )
				s_me.m_randomNumber[i] = UnityEngine.Random.Range( 0 , Int32.MaxValue );
			
			// The wave counter restarts for the new run.
			Wave.waveID = 0;
			
			if ( s_me.m_onStart )
				s_me.m_onStart.SetActive(true);
		}
		
		HUD.Clear();
		return true;
	}
	
	
	
	public static void RestartGame()
	{
		if ( s_me )
			s_me.Restart();
	}
	
	

	public static void PauseGame()
	{
		if ( s_me == null )
			return;
		
		// After the end, pause acts as restart. While playing it opens the menu, and otherwise it
		// returns to the game screen.
		if ( s_me.m_gameState >= State.ended )
		{
			s_me.Restart();
		}
		else
		if ( HUD.canPlay )
		{
			s_me.ShowMenu();
		}
		else
		{
			s_me.ShowGame();
		}
	}
	
	
	
	public static void OnDestroy( BaseUnit damaged , BaseUnit shooter , string label )
	{
		// Only destructions caused by the player count.
		if ( s_me == null || s_me.m_gameState >= State.ended || shooter == null || !shooter.isClient )
			return;
		
		// combo extension
		bool _wreckExtendCombo	= ( label == "WRECK" );
		// Wrecks and mines extend the combo deadline without raising the combo.
		bool _mineExtendCombo	= ( label == "MINE" );
		
		if ( _wreckExtendCombo || _mineExtendCombo )
		{
			s_me.m_nextCombo = Time.time + s_me.m_comboTime;
			
			if ( s_me.m_HUDScore )
				HUD.Fade( s_me.m_comboTime );
		}
		
		// game stats
		if ( _mineExtendCombo )
			s_me.m_minesDestroyed++;
	}



	public static void OnKill( BaseUnit killed , BaseUnit shooter )
	{
		if ( s_me == null || s_me.m_gameState >= State.ended )
			return;
		
		// player bonus
		if ( shooter && shooter.isClient )
		{
			// A 10-point enemy killed at combo 2 gives 10 * 3 = 30. The combo rises only after
			// scoring.
			int _scored = killed.m_score * ( 1 + s_me.m_combo );
			s_me.OnPlayerScore( shooter , _scored , killed.m_score );
			s_me.OnPlayerCombo();
			
			if ( s_me.m_showHUD )
				HUD.PrintWorld( _scored.ToString( "+0" ) , killed.position , s_me.m_comboTime );
			
			// slowmo
			float _slowFactor = s_me.m_timeScaleScore;
			
			// Inverts the divisor: 100 becomes 0.01.
			if ( _slowFactor > 0.001f )
				_slowFactor = 1 / _slowFactor;
			
			// The slow amount is always stored, but a freeze is only scheduled above 0.099. For 30
			// points: 30 * 0.01 = 0.3, so it triggers.
			if ( ( s_me.m_nextSlowVal = _scored * _slowFactor ) > 0.099f )
				s_me.Invoke( "OnKillFreeze" , 0.16f );
			
			// store kill count
			CountKill( killed.m_label );
			
			// update stats
			if ( killed.isRammed )
				s_me.m_rammed ++;
			
			// A bomber killed before it fired counts as negated.
			if ( !killed.hasFired && killed.m_label == "BOMBER" )
				s_me.m_negated ++;
			
			if ( killed.isShredded && killed.m_label == "MINER" )
				s_me.m_shredded ++;
		}
				
		// update wave
		BaseUnit _client = BaseUnit.client;

		// The player retargets when it has no target or its target just died. If no enemy is left,
		// the wave-clear bonus follows in 1 second, and CancelInvoke keeps it from stacking.
		if ( _client && ( ( _client.m_target == null )	|| ( killed == _client.m_target ) ) )
		{
			if ( ( _client.m_target = _client.GetBestEnemy() ) == null )
			{
				s_me.CancelInvoke( "OnWaveClear" );
				s_me.Invoke( "OnWaveClear" , 1.0f );
			}
		}
	}

	
	
	public static void CountKill( string label )
	{
		if ( s_me == null )
			return;
		
		// Every call counts toward total kills, even when no entry matches the label.
		s_me.m_kills++;
		
		for ( int i = 0 , _n = s_me.m_count.Length ; i < _n ; i++ )
		{
			Count _count = s_me.m_count[ i ];
			
			if ( _count.label == label )
			{
				_count.killed++;
				break;
			}
		}
	}


	
	public	static	void	CountWave()
	{
		if ( s_me )
		{
			// Zeroes every wave counter before the next wave is tallied.
			for ( int i = 0 , _n = s_me.m_count.Length ; i < _n ; i++ )
				s_me.m_count[ i ].waveCount = 0;
		}
	}


	
	public	static	void	CountWave( string label )
	{
		if ( s_me && label.Length > 0 )
		{
			for ( int i = 0 , _n = s_me.m_count.Length ; i < _n ; i++ )
			{
				Count _count = s_me.m_count[ i ];
				
				if ( _count.label == label )
				{
					// Only the first entry with a matching label is counted.
					_count.waveCount++;
					
					return;
				}
			}
		}
	}



	public	static	void	CountWave( Wing wing )
	{
		if ( wing )
		{
			// Counts each unit in the wing by its label.
			for ( int i = 0 , _n = wing.units ; i < _n ; i++ )
				CountWave( wing.GetUnit( i ).m_label );
		}
	}



	public static void PrintWave()
	{
		if ( s_me == null || s_me.m_gameState != State.active || !s_me.m_showHUD )
			return;
		
		int _labels = 0;
		string _log = string.Empty;
		
		HUD.Clear();
		HUD.Print( "NEW WAVE" );
		
		for ( int i = 0 , _n = s_me.m_count.Length ; i < _n ; i++ )
		{
			Count _count = s_me.m_count[ i ];
			int _waveCount = _count.waveCount;
			
			if ( _waveCount < 1 )
				continue;
			
			// Labels with counts above one get an S: 2 JET becomes "2 JETS".
			HUD.PrintBig( string.Format( _waveCount > 1 ? "{0} {1}S" : "{0} {1}" , _waveCount , _count.label ) );
			_labels++;
			_log += string.Format( _waveCount > 1 ? "{0} {1}S," : "{0} {1}," , _waveCount , _count.label );
		}
		
		// 1.5 seconds per label, at least 1: three labels stay for 4.5 seconds.
		HUD.Fade( Mathf.Max( 1 , _labels * 1.5f ) );
		
		Debug.Log( "NEW WAVE @ " + time + " (" + _log + ")" );
	}
	
	/// <summary>
	/// EOF Global public functions.
	/// </summary>
	#endregion

	
	
	/// <summary>
	/// UI interface.
	/// </summary>
	#region UI interface

	void	RestartButton()	{ Restart(); }

	/// <summary>
	/// EOF UI interface.
	/// </summary>
	#endregion



	/// <summary>
	/// Used by the count array to index each type of enemy.
	/// </summary>
	[System.Serializable]
	public class Count
	{
		/// <summary>
		/// Set in the inspector. The label is matched against unit labels by CountKill and
		/// CountWave.
		/// </summary>
		public string		label		= string.Empty;
		public int			killed		= 0;
		public int			waveCount	= 0;
	}



	/// <summary>
	/// Achievement object used to store player progress.
	/// </summary>
	private class Achievement
	{
		public	string		name		= string.Empty;
		public	int			progress	= 0;
		public	int			target		= 0;
		/// <summary>
		/// True for progress counted within one run. OnEndGame does not send that progress as
		/// stored progress.
		/// </summary>
		public	bool		singleRun	= false;
	}



	/// <summary>
	/// Game flow states.
	/// </summary>
	private enum State
	{
		/// <summary>
		/// Hold lasts while the server handshake runs. Waiting shows the title, active is a run in
		/// play, and ended shows the summary.
		/// </summary>
		hold		= 0,
		waiting		= 1,
		active		= 2,
		ended		= 3,
	}

}
