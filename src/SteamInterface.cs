/*
 * Keeps a single persistent object that wraps the Steamworks.NET stats, friends and user APIs
 * behind static methods. Each call that reaches Steam first checks `initialized` and returns a
 * default (0, empty string, null or false) until the state reaches 2. Polling `initializing`
 * creates the object if needed, requests the current stats and waits up to five seconds of
 * unscaled time, and the UserStatsReceived callback finishes setup. Before UploadScore or
 * DownloadScores can work, a board must be cached through FindLeaderboard and its call result.
 * Downloads fill m_scores for GetScore and GetScoreUser, and IsBusy reports whether any call
 * result is still pending.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Steamworks;

[DisallowMultipleComponent]
public class SteamInterface : MonoBehaviour {

	// User defined, but not expecting it to change.
	const int STATS_VERSION = 3;
	public string m_leaderboardName = string.Empty;

	// Auto.
	public int m_activePlayers = 0;
	public int m_leaderboardEntries = 0;

	// Links.
	private int m_initialized = 0;
	private bool m_steamOverlay = false;
	private float m_timeOut = 0.0f;
	/// <summary>
	/// Handles are added only by LeaderboardFindResult and looked up by name through
	/// GetLeaderboard.
	/// </summary>
	private List<SteamLeaderboard_t> m_leaderboards = new List<SteamLeaderboard_t>();
	private List<Score> m_scores = new List<Score>();
	private Callback<UserStatsUnloaded_t> m_userStatsUnloaded;
	private Callback<UserStatsReceived_t> m_userStatsReceived;
	private Callback<UserStatsStored_t> m_userStatsStored;
	private Callback<UserAchievementStored_t> m_userAchievementStored;
	private Callback<PersonaStateChange_t> m_personaStateChange;
	private CallResult<NumberOfCurrentPlayers_t> m_numberOfCurrentPlayers;
	private CallResult<LeaderboardFindResult_t> m_leaderboardFindResult;
	private CallResult<LeaderboardScoresDownloaded_t> m_leaderboardScoresDownloaded;
	private CallResult<LeaderboardScoreUploaded_t> m_leaderboardScoreUploaded;
	private Callback<GameOverlayActivated_t> m_steamOverlayActivated;

	// Q&A.
	public static bool initialized { get { return s_me && s_me.m_initialized > 1; } }
	/// <summary>
	/// When no instance exists, this creates one, and Awake assigns s_me during AddComponent. It
	/// returns true while still waiting for stats.
	/// </summary>
	public static bool initializing { get { return (s_me ?? new GameObject("SteamInterface").AddComponent<SteamInterface>()).Initializing(); } }
	public static bool steamInitialized { get { return SteamManager.Initialized; } }
	public static bool steamOverlay { get { return s_me ? s_me.m_steamOverlay : false; } }
	public static int activePlayers { get { return s_me ? s_me.m_activePlayers : 0; } }
	public static int scores { get { return s_me ? s_me.m_scores.Count : 0; } }
	public static int leaderboardEntries { get { return s_me ? s_me.m_leaderboardEntries : 0; } }
	public static string leaderboardName { get { return s_me ? s_me.m_leaderboardName : string.Empty; } }
	/// <summary>
	/// Fixed ID that UserStatsReceived compares with the callback's game ID before checking the
	/// stats version.
	/// </summary>
	public static AppId_t steamAppID { get { return (AppId_t)480u; } }

	// Static methods.
	public static void Clear () {
		if( s_me == null ) return;
		s_me.m_activePlayers = 0;
		s_me.m_leaderboardEntries = 0;
		s_me.m_leaderboardName = string.Empty;
		s_me.m_scores.Clear();
	}
	/// <summary>
	/// IsActive is true while a call result waits for its reply.
	/// </summary>
	public static bool IsBusy () {
		// Check for currently processing results.
		if( !initialized ) return false;
		if( s_me.m_numberOfCurrentPlayers.IsActive() ) return true;
		if( s_me.m_leaderboardFindResult.IsActive() ) return true;
		if( s_me.m_leaderboardScoresDownloaded.IsActive() ) return true;
		if( s_me.m_leaderboardScoreUploaded.IsActive() ) return true;
		return false;
	}
	public static void GetActivePlayers () {
		// Queue an update to the active players.
		if( initialized ) {
			s_me.m_numberOfCurrentPlayers.Set( SteamUserStats.GetNumberOfCurrentPlayers(), null );
		}
	}
	public static void FindLeaderboard ( string boardName, bool create = false ) {
		// Queue search for leaderboard by name.
		if( initialized && s_me.GetLeaderboard(boardName) == nullLeaderboard ) {
			s_me.m_leaderboardFindResult.Set( (create)
				? SteamUserStats.FindOrCreateLeaderboard( boardName, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric )
				: SteamUserStats.FindLeaderboard( boardName ), null );
		}
	}
	/// <summary>
	/// ForceUpdate replaces the user's entry even with a lower score. True only means the upload
	/// was queued.
	/// </summary>
	public static bool UploadScore ( string boardName, int score, int[] details, int detailsCount ) {
		// Check for valid data.
		SteamLeaderboard_t board = initialized ? s_me.GetLeaderboard( boardName ) : nullLeaderboard;
		if( board == nullLeaderboard ) return false;

		// Upload score to leaderboard.
		s_me.m_leaderboardScoreUploaded.Set( SteamUserStats.UploadLeaderboardScore( board, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, score, details, detailsCount ), null );
		return true;
	}
	/// <summary>
	/// With aroundUser, the range is relative to the user's rank. Otherwise it is absolute global
	/// ranks.
	/// </summary>
	public static bool DownloadScores ( string boardName, int rangeStart, int rangeEnd, bool aroundUser ) {
		// Check for valid data.
		SteamLeaderboard_t board = initialized ? s_me.GetLeaderboard( boardName ) : nullLeaderboard;
		if( board == nullLeaderboard ) return false;

		// Download set of entries.
		s_me.m_leaderboardScoresDownloaded.Set( SteamUserStats.DownloadLeaderboardEntries(
			board, aroundUser ? ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser : ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, rangeStart, rangeEnd
		), null );
		return true;
	}
	public static ulong GetUserID () {
		return initialized ? (ulong)SteamUser.GetSteamID() : 0;
	}
	public static string GetUserName () {
		// Before initialization this returns "USER" on the web player and the OS account name
		// elsewhere.
		return initialized ? SteamFriends.GetPersonaName() : Application.isWebPlayer ? "USER" : System.Environment.UserName;
	}
	public static string GetUserName ( ulong userID ) {
		return initialized ? SteamFriends.GetFriendPersonaName( new CSteamID(userID) ) : "unknown";
	}
	public static int GetStat ( string name ) {
		// Get stat.
		int v = 0;
		// A failed read also returns 0, so it cannot be told apart from a stat whose value is 0.
		return (initialized && SteamUserStats.GetStat(name, out v)) ? v : 0;
	}
	public static int SetStat ( string name, int delta ) {
		// Change stat.
		int v = 0;
		// Read-modify-write, e.g. a stored 7 with delta 3 becomes 10 and returns 10. The change
		// stays local until UploadStats calls StoreStats.
		if( initialized && SteamUserStats.GetStat(name, out v) && SteamUserStats.SetStat(name, v+delta) ) {
			return v+delta;
		}
		return 0;
	}
	public static int ResetStat ( string name, int val ) {
		// Set stat.
		if( initialized && SteamUserStats.SetStat(name, val) ) {
			return val;
		}
		return 0;
	}
	public static bool GetAchievement ( string name ) {
		// Get achievement progress.
		bool v = false;
		return initialized && SteamUserStats.GetAchievement( name, out v ) && v;
	}
	public static void SetAchievement ( string name ) {
		// Unlock some operational parameters.
		if( initialized && !GetAchievement(name) ) {
			SteamUserStats.SetAchievement( name );
		}
	}
	public static void SetAchievementProgress ( string name, int progress, int target ) {
		// Unlock some operational parameters.
		if( initialized ) {
			SteamUserStats.IndicateAchievementProgress( name, (uint)progress, (uint)target );
		}
	}
	public static string GetAchievementName ( string name ) {
		// Get name.
		return initialized ? SteamUserStats.GetAchievementDisplayAttribute( name, "name" ) : string.Empty;
	}
	public static string GetAchievementDesc ( string name ) {
		// Get description.
		return initialized ? SteamUserStats.GetAchievementDisplayAttribute( name, "desc" ) : string.Empty;
	}
	public static void UploadStats () {
		// Push data up to Steam services.
		if( initialized ) {
			SteamUserStats.StoreStats();
		}
	}
	public static Score GetScore ( int index ) {
		// Returns null when out of range or when no instance exists.
		return (s_me && (index > -1) && (index < s_me.m_scores.Count)) ? s_me.m_scores[index] : null;
	}
	public static Score GetScoreUser() {
		if( s_me == null ) return null;
		ulong userID = GetUserID();
		// Linear scan for the user's ID. Before initialization the ID is 0.
		for( int i = 0, count = s_me.m_scores.Count; i < count; i++ ) {
			Score score = s_me.m_scores[i];
			if( score.playerID == userID )
				return score;
		}
		return null;
	}

	// Nested types.
	public class Score {
		/// <summary>
		/// One downloaded entry. The eight detail slots are filled by Steam, and detailsCount
		/// limits which ones GetDetail returns.
		/// </summary>
		public int position, score, detailsCount;
		public ulong playerID;
		public int[] details = new int[8];
		public int GetDetail ( int index ) {
			return (index > -1) && (index < detailsCount) ?  details[index] : 0; }
	}

	// Monobehaviours.
	private void Awake () {
		// Singleton setup.
		if( s_me != null ) {
			GameObject.Destroy( gameObject );
			return;
		}
		s_me = this;
		DontDestroyOnLoad( gameObject );
	}
	private void OnEnable () {
		// Initialize callbacks.
		m_userStatsUnloaded = Callback<UserStatsUnloaded_t>.Create( UserStatsUnloaded );
		m_userStatsReceived = Callback<UserStatsReceived_t>.Create( UserStatsReceived );
		m_userStatsStored = Callback<UserStatsStored_t>.Create( UserStatsStored );
		m_userAchievementStored = Callback<UserAchievementStored_t>.Create( UserAchievementStored );
		m_personaStateChange = Callback<PersonaStateChange_t>.Create( PersonaStateChange );
		m_numberOfCurrentPlayers = CallResult<NumberOfCurrentPlayers_t>.Create( NumberOfCurrentPlayers );
		m_leaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create( LeaderboardFindResult );
		m_leaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create( LeaderboardScoresDownloaded );
		m_leaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create( LeaderboardScoreUploaded );
		m_steamOverlayActivated = Callback<GameOverlayActivated_t>.Create( OverlayActivated );
	}
	private void OnDestroy () {
		// Singleton clean.
		if( s_me == this ) {
			s_me = null;
		}
	}

	// Internal.
	private static SteamInterface s_me = null;
	private static SteamLeaderboard_t nullLeaderboard = new SteamLeaderboard_t( 0 );
	/// <summary>
	/// The first call after Steam is ready requests stats and returns true. Later calls return true
	/// only while the state is 1 and the timeout has not passed. After five seconds it returns
	/// false, but `initialized` stays false until stats arrive.
	/// </summary>
	private bool Initializing () {
		// Handle late steam initialization.
		if( !SteamManager.Initialized ) return false;
		if( m_initialized == 0 ) {
			SteamUserStats.RequestCurrentStats();
			m_initialized = 1; // 1 which is initializing, 2 which is initialized.
			m_timeOut = Time.unscaledTime + 5.0f;
			return true;
		}

		// Handle stat retrieval timeout.
		if( (m_initialized == 1) && (m_timeOut > Time.unscaledTime) ) return true;
		return false;
	}
	private SteamLeaderboard_t GetLeaderboard ( string boardName ) {
		// Find leaderboard by name.
		for( int i = 0, count = m_leaderboards.Count; i < count; i++ ) {
			SteamLeaderboard_t board = m_leaderboards[i];
			// Names are fetched from Steam for each cached handle on every lookup.
			if( boardName == SteamUserStats.GetLeaderboardName(board) ) return board;
		}

		// No leaderboard found.
		return nullLeaderboard;
	}
	private void UserStatsUnloaded ( UserStatsUnloaded_t pCallback ) {
		Debug.Log( "[" + UserStatsUnloaded_t.k_iCallback + " - UserStatsUnloaded] - " + pCallback.m_steamIDUser );
	}
	private void UserStatsReceived ( UserStatsReceived_t pCallback ) {
		Debug.Log( "[" + UserStatsReceived_t.k_iCallback + " - UserStatsReceived] - " + pCallback.m_nGameID + " -- " + pCallback.m_eResult + " -- " + pCallback.m_steamIDUser );
		// Only acts on the current user's stats for steamAppID. E.g. a stored version 2 against 3
		// resets all stats and achievements, writes 3 and stores it.
		if( (pCallback.m_steamIDUser == SteamUser.GetSteamID()) && (pCallback.m_nGameID == (ulong)steamAppID) ) {
			// Check for stand stats reset.
			int v = 0;
			if( SteamUserStats.GetStat("statsVersion", out v) && (v != STATS_VERSION) ) {
				SteamUserStats.ResetAllStats( true );
				SteamUserStats.SetStat( "statsVersion", STATS_VERSION );
				SteamUserStats.StoreStats();
				Debug.Log( "Steam stats resetted to version " + STATS_VERSION + "!" );
			}
		}
		// Reached for every stats callback, whatever its user or result, so any reply completes
		// initialization.
		m_initialized = 2;
	}
	private void UserStatsStored ( UserStatsStored_t pCallback ) {
		Debug.Log( "[" + UserStatsStored_t.k_iCallback + " - UserStatsStored] - " + pCallback.m_nGameID + " -- " + pCallback.m_eResult );
	}
	private void UserAchievementStored ( UserAchievementStored_t pCallback ) {
		Debug.Log( "[" + UserAchievementStored_t.k_iCallback + " - UserAchievementStored] - " + pCallback.m_nGameID + " -- " + pCallback.m_bGroupAchievement + " -- " + pCallback.m_rgchAchievementName + " -- " + pCallback.m_nCurProgress + " -- " + pCallback.m_nMaxProgress );
	}
	private void PersonaStateChange ( PersonaStateChange_t pCallback ) {
		Debug.Log( "[" + UserAchievementStored_t.k_iCallback + " - PersonaStateChange] - " + pCallback.m_ulSteamID + " -- " + pCallback.m_nChangeFlags );
	}
	private void NumberOfCurrentPlayers ( NumberOfCurrentPlayers_t pCallback, bool bIOFailure ) {
		Debug.Log( "[" + NumberOfCurrentPlayers_t.k_iCallback + " - NumberOfCurrentPlayers] - " + pCallback.m_bSuccess + " -- " + pCallback.m_cPlayers );
		// The count updates only on success without an IO failure. Otherwise the old value stays.
		if( (pCallback.m_bSuccess == 1) && !bIOFailure ) this.m_activePlayers = pCallback.m_cPlayers;
	}
	private void LeaderboardFindResult ( LeaderboardFindResult_t pCallback, bool bIOFailure ) {
		// Boards are deduplicated by name, so repeated find results do not grow the list.
		if( pCallback.m_bLeaderboardFound != 0 ) {
			string name = SteamUserStats.GetLeaderboardName( pCallback.m_hSteamLeaderboard );
			bool isNew = true;
			for( int i = 0, count = m_leaderboards.Count; i < count; i++ ) {
				if( name == SteamUserStats.GetLeaderboardName(m_leaderboards[i]) ) {
					isNew = false;
					break;
				}
			}
			if( isNew ) {
				m_leaderboards.Add( pCallback.m_hSteamLeaderboard );
				Debug.Log( name + " Leaderboard found and saved! - " + pCallback.m_hSteamLeaderboard );
			}
		} else {
			Debug.Log( "Leaderboard not found!" );
		}
	}
	private void LeaderboardScoresDownloaded ( LeaderboardScoresDownloaded_t pCallback, bool bIOFailure ) {
		Debug.Log( "[" + LeaderboardScoresDownloaded_t.k_iCallback + " - LeaderboardScoresDownloaded] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_hSteamLeaderboardEntries + " -- " + pCallback.m_cEntryCount );

		// Cache for fast user lookup.
		m_scores.Clear();
		LeaderboardEntry_t scoreUser = new LeaderboardEntry_t();
		if( pCallback.m_cEntryCount > 0 ) {
			// Get details of users.
			for( int i = 0; i < pCallback.m_cEntryCount; i++ ) {
				Score score = new Score();
				if( SteamUserStats.GetDownloadedLeaderboardEntry( pCallback.m_hSteamLeaderboardEntries, i, out scoreUser, score.details, score.details.Length ) ) {
					score.position = scoreUser.m_nGlobalRank;
					score.score = scoreUser.m_nScore;
					// Capped at the eight slots even if the entry reports more.
					score.detailsCount = Mathf.Min( scoreUser.m_cDetails, score.details.Length );
					score.playerID = (ulong)scoreUser.m_steamIDUser;
					m_scores.Add( score );
					// Requests the entrant's name so GetUserName(ulong) can show it later. The
					// true argument asks for the name only.
					SteamFriends.RequestUserInformation( scoreUser.m_steamIDUser, true );
				}
			}

			// Update leaderboard board data.
			m_leaderboardEntries = SteamUserStats.GetLeaderboardEntryCount( pCallback.m_hSteamLeaderboard );
			m_leaderboardName = SteamUserStats.GetLeaderboardName( pCallback.m_hSteamLeaderboard );
		} else {
			m_leaderboardEntries = 0;
			m_leaderboardName = string.Empty;
		}
	}
	private void LeaderboardScoreUploaded ( LeaderboardScoreUploaded_t pCallback, bool bIOFailure ) {
		Debug.Log( "[" + LeaderboardScoreUploaded_t.k_iCallback + " - LeaderboardScoreUploaded] - " + pCallback.m_bSuccess + " -- " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged + " -- " + pCallback.m_nGlobalRankNew + " -- " + pCallback.m_nGlobalRankPrevious );
	}
	private void OverlayActivated ( GameOverlayActivated_t pCallback ) {
		m_steamOverlay = pCallback.m_bActive != 0;
	}
}
